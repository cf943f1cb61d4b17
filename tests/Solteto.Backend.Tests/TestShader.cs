using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Solteto.Backend.Platform.OpenGL;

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

    public static TestShader VertexColor()
    {
        var shader = new TestShader(new BasicEffect(GLThread.Device), "BasicEffect_VertexColor");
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
