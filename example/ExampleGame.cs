/*
 * A MonoGame DesktopGL game that draws a vertex-coloured quad through the backend instead of
 * MonoGame's own drawing. Escape or closing the window ends it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Solteto.Backend;
using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using Solteto.Backend.Render;

namespace Solteto.Backend.Example;

public class ExampleGame : Game
{
    /// <summary>
    /// LoadContent sets these and only Draw uses them; Draw runs after LoadContent, and null! marks
    /// them as filled before use.
    /// </summary>
    private QuadShader shader = null!;
    private VBO vertices = null!;
    private IBO indices = null!;

    /// <summary>
    /// GraphicsDeviceManager registers itself with the game it is given, so the instance does not
    /// need to be kept.
    /// </summary>
    public ExampleGame() => _ = new GraphicsDeviceManager(this);

    protected override void Initialize()
    {
        // MonoGame has already created the GraphicsDevice when Initialize runs, so the backend and
        // the LyGLApi calls below find it; the device is passed as a function, not a value.
        LyBackend.Initialize(() => GraphicsDevice);
        Console.WriteLine($"GL major version: {LyBackend.Compatibilities.GLMajorVersion}");
        Console.WriteLine($"Supports: {LyBackend.Compatibilities.Supports}");
        Console.WriteLine($"Refresh rate: {LyGLApi.GetRefreshRate()}");
        base.Initialize();
    }

    protected override void LoadContent()
    {
        var effect = new BasicEffect(GraphicsDevice);
        // Picks, by its position in the effect's list, the BasicEffect technique that reads vertex
        // colours.
        shader = new QuadShader(effect, effect.Techniques.ToList().FindIndex(t => t.Name == "BasicEffect_VertexColor"));
        // Four corners, counter-clockwise from the bottom left, each with its own colour.
        vertices = VBO.Create(VertexPositionColor.VertexDeclaration, new[]
        {
            new VertexPositionColor(new Vector3(-0.5f, -0.5f, 0), Color.Red),
            new VertexPositionColor(new Vector3(0.5f, -0.5f, 0), Color.Lime),
            new VertexPositionColor(new Vector3(0.5f, 0.5f, 0), Color.Blue),
            new VertexPositionColor(new Vector3(-0.5f, 0.5f, 0), Color.Yellow),
        });
        // Two triangles, 0-1-2 and 0-2-3, share the diagonal from corner 0 to corner 2 and
        // together cover the quad.
        indices = IBO.Create(IndexElementSize.SixteenBits, new short[] { 0, 1, 2, 0, 2, 3 });
    }

    protected override void Update(GameTime gameTime)
    {
        if (Keyboard.GetState().IsKeyDown(Keys.Escape))
            Exit();
        base.Update(gameTime);
    }

    protected override void Draw(GameTime gameTime)
    {
        // Runs the work queued for the main thread before anything is drawn this frame.
        LyBackend.Update();
        LyGLApi.Clear(Color.CornflowerBlue);

        // A white diffuse colour leaves the vertex colours unchanged, and a scale of 1.5 moves the
        // corners from ±0.5 to ±0.75.
        shader.ParameterOf("DiffuseColor").SetValue(Vector4.One);
        shader.ParameterOf("WorldViewProj").SetValue(Matrix.CreateScale(1.5f));

        Frame.Shader = shader;
        Frame.SetVertexBuffer(vertices);
        Frame.IndexBuffer = indices;
        // Two triangles use all six indices in the index buffer.
        Frame.DrawElementsIndexed(GLPrimitiveType.Triangles, 2);

        base.Draw(gameTime);
    }

    private class QuadShader(Effect source, int technique) : GLShader(source, technique);
}
