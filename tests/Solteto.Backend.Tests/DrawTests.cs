/*
 * Draws into the 64-pixel back buffer of the shared test game and samples single pixels to check
 * what the backend sent. Each test sets Frame.Shader, vertex buffers and an index buffer, calls
 * DrawElementsIndexed or DrawElements, and compares GLThread.Pixel with the colour expected from
 * the vertex data and shader parameters. Frame state carries over between tests on the one GL
 * thread, so tests set the shader and buffers they use before drawing. Other tests cover texture
 * binding and unbinding across programs, the exceptions for a missing shader or index buffer,
 * GraphicsFrameProcessor, and clearing with or without a rectangle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using Solteto.Backend.Reflections;
using Solteto.Backend.Render;

using Xunit;

namespace Solteto.Backend.Tests;

public class DrawTests
{
    /// <summary>
    /// With Size 64 these are 16, 48 and 32: one sample point in each half of the screen, halfway
    /// down.
    /// </summary>
    private const int Left = GLThread.Size / 4, Right = GLThread.Size * 3 / 4, Middle = GLThread.Size / 2;

    [Fact]
    public void IndexedDrawUsesVertexColoursAndTheShadersParameters()
    {
        GLThread.Run(() =>
        {
            var shader = TestShader.VertexColor();
            LyGLApi.Clear(Color.Black);
            Frame.Shader = shader;
            // The quad covers only the left half of the screen, so the right sample stays at the
            // clear colour.
            Frame.SetVertexBuffer(VBO.Create(VertexPositionColor.VertexDeclaration, TestShader.LeftHalf(new Color(255, 128, 0))));
            Frame.IndexBuffer = IBO.Create(IndexElementSize.SixteenBits, TestShader.QuadIndices);

            // DiffuseColor multiplies the vertex colour per channel: 128 times 0.5 gives the 64 in
            // green, and 255 times 1 keeps red.
            shader.ParameterOf("DiffuseColor").SetValue(new Vector4(1, 0.5f, 1, 1));
            Frame.DrawElementsIndexed(GLPrimitiveType.Triangles, 2);
            Assert.Equal(new Color(255, 64, 0), GLThread.Pixel(Left, Middle));
            Assert.Equal(Color.Black, GLThread.Pixel(Right, Middle));

            LyGLApi.Clear(Color.Black);
            shader.ParameterOf("DiffuseColor").SetValue(new Vector4(0, 1, 1, 1));
            // A translation of one unit moves the quad from the left half to the right, and
            // DiffuseColor (0, 1, 1, 1) turns the orange vertices into (0, 128, 0). Both
            // parameters change after the first draw and must reach the program at the next one.
            shader.ParameterOf("WorldViewProj").SetValue(Matrix.CreateTranslation(1, 0, 0));
            Frame.DrawElementsIndexed(GLPrimitiveType.Triangles, 2);
            Assert.Equal(Color.Black, GLThread.Pixel(Left, Middle));
            Assert.Equal(new Color(0, 128, 0), GLThread.Pixel(Right, Middle));
        });
    }

    [Fact]
    public void SeveralVertexBuffersDrawTogetherAcrossDraws()
    {
        GLThread.Run(() =>
        {
            var corners = TestShader.LeftHalf(Color.Red);
            // Builds a buffer whose declaration holds a single element at offset 0, so positions
            // and colours live in separate buffers.
            VBO Buffer<T>(VertexElementFormat format, VertexElementUsage usage, T[] data) where T : struct
                => VBO.Create(new VertexDeclaration(new VertexElement(0, format, usage, 0)), data);
            VBO Colours(Color color) => Buffer(VertexElementFormat.Color, VertexElementUsage.Color, corners.Select(_ => color).ToArray());
            var positions = Buffer(VertexElementFormat.Vector3, VertexElementUsage.Position, corners.Select(v => v.Position).ToArray());
            var (cyan, yellow) = (Colours(Color.Cyan), Colours(Color.Yellow));
            Frame.Shader = TestShader.VertexColor();
            Frame.IndexBuffer = IBO.Create(IndexElementSize.SixteenBits, TestShader.QuadIndices);

            // The unchanged positions stay in the second draw; the yellow slot, kept through the
            // interleaved draw, points into its own buffer again in the last.
            foreach (var (buffers, colour) in new[] { (new[] { positions, cyan }, Color.Cyan), ([positions, yellow], Color.Yellow),
                         ([VBO.Create(VertexPositionColor.VertexDeclaration, corners)], Color.Red), ([positions, yellow], Color.Yellow) })
            {
                LyGLApi.Clear(Color.Black);
                // Replaces the whole set of bound vertex buffers for the next draw.
                Frame.SetVertexBuffers(buffers);
                Frame.DrawElementsIndexed(GLPrimitiveType.Triangles, 2);
                Assert.Equal(colour, GLThread.Pixel(Left, Middle));
            }
        });
    }

    [Fact]
    public void EveryProgramDrawsWithItsShadersCurrentParameters()
    {
        GLThread.Run(() =>
        {
            // Two shaders of the same kind that differ only in DiffuseColor; on white vertices the
            // pixel equals that colour.
            var red = TestShader.VertexColor();
            var green = TestShader.VertexColor();
            red.ParameterOf("DiffuseColor").SetValue(Color.Red.ToVector4());
            green.ParameterOf("DiffuseColor").SetValue(Color.Lime.ToVector4());
            Frame.SetVertexBuffer(VBO.Create(VertexPositionColor.VertexDeclaration, TestShader.LeftHalf(Color.White)));
            Frame.IndexBuffer = IBO.Create(IndexElementSize.SixteenBits, TestShader.QuadIndices);

            // Going back to red after green checks that the draw uses red's own parameter, not the
            // one last sent for green.
            foreach (var shader in new[] { red, green, red })
            {
                Frame.Shader = shader;
                Frame.DrawElementsIndexed(GLPrimitiveType.Triangles, 2);
                Assert.Equal(shader == red ? Color.Red : Color.Lime, GLThread.Pixel(Left, Middle));
            }

            // The second pass draws over the first, each with its own program.
            Frame.Shader = TestShader.TwoPasses();
            foreach (var colour in new[] { Color.Red, Color.Lime })
            {
                // Each new colour must show after a single draw of the two-pass shader.
                Frame.Shader.ParameterOf("DiffuseColor").SetValue(colour.ToVector4());
                Frame.DrawElementsIndexed(GLPrimitiveType.Triangles, 2);
                Assert.Equal(colour, GLThread.Pixel(Left, Middle));
            }
        });
    }

    [Fact]
    public void DrawWithoutIndicesAndWithATexture()
    {
        GLThread.Run(() =>
        {
            // A BasicEffect technique that samples a texture: the 1x1 blue texture with texture
            // coordinates of zero gives blue everywhere, and a DiffuseColor of one leaves it
            // unchanged.
            var shader = new TestShader(new BasicEffect(GLThread.Device), "BasicEffect_Texture");
            var texture = new Texture2D(GLThread.Device, 1, 1);
            texture.SetData([Color.Blue]);
            shader.ParameterOf("DiffuseColor").SetValue(Vector4.One);
            shader.ParameterOf("WorldViewProj").SetValue(Matrix.Identity);
            shader.ParameterOf("Texture").SetValue(texture);
            var corners = TestShader.LeftHalf(Color.White);
            // Expands the quad into one vertex per index, so the non-indexed draw of two triangles
            // covers the same shape as the indexed tests.
            var vertices = TestShader.QuadIndices.Select(i => new VertexPositionTexture(corners[i].Position, Vector2.Zero)).ToArray();

            LyGLApi.Clear(Color.Black);
            Frame.Shader = shader;
            Frame.SetVertexBuffers(VBO.Create(VertexPositionTexture.VertexDeclaration, vertices));
            Frame.DrawElements(GLPrimitiveType.Triangles, 2);

            Assert.Equal(Color.Blue, GLThread.Pixel(Left, Middle));
            Assert.Equal(Color.Black, GLThread.Pixel(Right, Middle));
            // Selects the unit of the shader's only sampler in its only application, so the
            // binding query below reads that unit.
            LyGLApi.Delegates.ActiveTexture(TextureUnit.Texture0 + shader.Applications.Single().Samplers.Values.Single().TextureSlot);
            // The texture's GL name is read from MonoGame's private glTexture field and must be
            // the texture bound on that unit.
            Assert.Equal(Fields.Read<int>(texture, "glTexture"), GLQuery.Integer(0x8069 /* GL_TEXTURE_BINDING_2D */));

            // Two programs without textures: the first unbinds the texture, the second has none to unbind.
            foreach (var technique in new[] { "BasicEffect", "BasicEffect_NoFog" })
            {
                Frame.Shader = new TestShader(new BasicEffect(GLThread.Device), technique);
                Frame.DrawElements(GLPrimitiveType.Triangles, 2);
            }
            // Unbinding when nothing is bound must leave no GL error behind.
            Assert.Equal(GLErrorCode.NoError, LyGLApi.Error());

            // The second slot's texture, bound again by another shader over the same program, is
            // unbound by the next program without textures.
            TestShader Dual()
            {
                // Each call builds a separate shader; both of its samplers get the same texture.
                var dual = new TestShader(new DualTextureEffect(GLThread.Device), "DualTextureEffect");
                dual.ParameterOf("Texture").SetValue(texture);
                dual.ParameterOf("Texture2").SetValue(texture);
                return dual;
            }
            foreach (var next in new[] { Dual(), Dual(), new TestShader(new BasicEffect(GLThread.Device), "BasicEffect") })
            {
                Frame.Shader = next;
                Frame.DrawElements(GLPrimitiveType.Triangles, 2);
            }
            // Unit 1 holds the second slot, which the BasicEffect draw must have cleared.
            LyGLApi.Delegates.ActiveTexture(TextureUnit.Texture0 + 1);
            Assert.Equal(0, GLQuery.Integer(0x8069 /* GL_TEXTURE_BINDING_2D */));
        });
    }

    [Fact]
    public void DrawingNeedsAShaderAndIndexedDrawingAnIndexBuffer()
    {
        GLThread.Run(() =>
        {
            // The index buffer is set so that only the missing shader can cause the throw; the
            // second half reverses this. Both failures surface as NullReferenceException with
            // these exact messages.
            Frame.Shader = null;
            Frame.IndexBuffer = IBO.Create(IndexElementSize.SixteenBits, TestShader.QuadIndices);
            Assert.Equal("Shader cannot be null!",
                Assert.Throws<NullReferenceException>(() => Frame.DrawElements(GLPrimitiveType.Triangles, 2)).Message);

            Frame.Shader = TestShader.VertexColor();
            Frame.IndexBuffer = null;
            Assert.Equal("IndexBuffer cannot be null during indexed drawing",
                Assert.Throws<NullReferenceException>(() => Frame.DrawElementsIndexed(GLPrimitiveType.Triangles, 2)).Message);
        });
    }

    [Fact]
    public void FrameProcessorDrawsTheBuffersItWasGiven()
    {
        GLThread.Run(() =>
        {
            // The processor keeps its own vertex and index buffers; Frame.IndexBuffer is cleared
            // so the draw can succeed only with the processor's index buffer.
            var processor = new GraphicsFrameProcessor();
            processor.SetVertexBuffer(VBO.Create(VertexPositionColor.VertexDeclaration, TestShader.LeftHalf(Color.Lime)));
            processor.SetIndexBuffer(IBO.Create(IndexElementSize.SixteenBits, TestShader.QuadIndices));
            Frame.Shader = TestShader.VertexColor();
            Frame.IndexBuffer = null;

            LyGLApi.Clear(Color.Black);
            processor.Draw();
            Assert.Equal(Color.Lime, GLThread.Pixel(Left, Middle));
            Assert.Equal(Color.Black, GLThread.Pixel(Right, Middle));

            // Replacing the processor's vertex buffer must take effect at the next Draw.
            processor.SetVertexBuffer(VBO.Create(VertexPositionColor.VertexDeclaration, TestShader.LeftHalf(Color.Red)));
            processor.Draw();
            Assert.Equal(Color.Red, GLThread.Pixel(Left, Middle));
        });
    }

    [Fact]
    public void ClearFillsTheBackBufferOrOnlyARectangle()
    {
        GLThread.Run(() =>
        {
            LyGLApi.Clear(Color.Red);
            Assert.Equal(Color.Red, GLThread.Pixel(0, 0));
            Assert.Equal(Color.Red, GLThread.Pixel(GLThread.Size - 1, GLThread.Size - 1));

            // Cloned before the rectangle clear, to check afterwards that the clear left the
            // frame's scissor prop as it was.
            var scissor = Frame.Props.Scissor.Clone();
            // Rectangle (0, 0, 32, 16) in top-left coordinates: pixel (1, 1) lies inside it, (48,
            // 1) to its right and (1, 48) below it.
            LyGLApi.Clear(Color.Blue, new Rectangle(0, 0, Middle, Left));
            Assert.Equal(Color.Blue, GLThread.Pixel(1, 1));
            Assert.Equal(Color.Red, GLThread.Pixel(Right, 1));
            Assert.Equal(Color.Red, GLThread.Pixel(1, Right));
            Assert.True(Frame.Props.Scissor.Equals(scissor));
            // After the clear, GL's scissor test must be off again.
            Assert.False(GLQuery.IsEnabled(0x0C11 /* GL_SCISSOR_TEST */));

            // A null rectangle clears the whole back buffer, as the overload without one does.
            LyGLApi.Clear(Color.Lime, null);
            Assert.Equal(Color.Lime, GLThread.Pixel(1, 1));
            Assert.Equal(Color.Lime, GLThread.Pixel(Right, Right));
        });
    }
}
