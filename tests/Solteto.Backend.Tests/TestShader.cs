using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Reflections;

namespace Solteto.Backend.Tests;

/// <summary>
/// A GLShader over one technique of MonoGame's BasicEffect, as a caller writes one.
/// </summary>
internal class TestShader : GLShader
{
    public TestShader(Effect source, string technique) : base(source, IndexOf(source, technique))
    {
    }

    public TestShader(GraphicsDevice device, byte[] bytecode, string technique)
        : base(device, bytecode, IndexOf(new BasicEffect(device), technique))
    {
    }

    public static TestShader VertexColor() => VertexColor(new BasicEffect(GLThread.Device));

    /// <summary>
    /// The vertex colour pass, then BasicEffect's plain pass: a program of its own over the same
    /// constant buffers.
    /// </summary>
    public static TestShader TwoPasses()
    {
        var effect = new BasicEffect(GLThread.Device);
        var passes = effect.Techniques["BasicEffect_VertexColor"].Passes;
        Fields.Write(passes, "_passes", new[] { passes[0], effect.Techniques["BasicEffect"].Passes[0] });
        return VertexColor(effect);
    }

    private static TestShader VertexColor(Effect effect)
    {
        var shader = new TestShader(effect, "BasicEffect_VertexColor");
        shader.ParameterOf("DiffuseColor").SetValue(Vector4.One);
        shader.ParameterOf("WorldViewProj").SetValue(Matrix.Identity);
        return shader;
    }

    /// <summary>
    /// Four counter-clockwise corners of the left half of the screen, in one colour.
    /// </summary>
    public static VertexPositionColor[] LeftHalf(Color color) =>
    [
        new(new Vector3(-1, -1, 0), color),
        new(new Vector3(0, -1, 0), color),
        new(new Vector3(0, 1, 0), color),
        new(new Vector3(-1, 1, 0), color),
    ];

    public static readonly short[] QuadIndices = [0, 1, 2, 0, 2, 3];

    private static int IndexOf(Effect effect, string technique)
        => effect.Techniques.ToList().FindIndex(t => t.Name == technique);
}
