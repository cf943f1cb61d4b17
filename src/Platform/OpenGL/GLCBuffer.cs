/*
 * One constant buffer of a GLShader, taken from MonoGame's ConstantBuffer by reflection. Update
 * copies the values of the parameters written since its last update into its own bytes, laid out
 * as MonoGame's GLSL reads them: each row of a vector or matrix in its own 16-byte register.
 * PlatformApply sends those bytes to the program's vec4 array uniform of the buffer's name unless
 * that uniform holds this buffer's latest write: shaders over the same units share one program,
 * and each pass of a technique has a program of its own.
 */
using Microsoft.Xna.Framework.Graphics;

using Solteto.Backend.Reflections;

namespace Solteto.Backend.Platform.OpenGL;

internal class GLCBuffer
{
    private const int RegisterSize = 16;
    private const int ElementSize = 4;

    private static readonly Dictionary<(GLShaderProgram Program, string Name), (GLCBuffer Buffer, int Version)> Uploaded = new();

    private readonly byte[] buffer;
    private readonly string name;
    private readonly int[] parameters;
    private readonly int[] offsets;

    private ulong stateKey;
    private int version;

    private GLCBuffer(int size, string name, int[] parameters, int[] offsets)
    {
        buffer = new byte[size];
        this.name = name;
        this.parameters = parameters;
        this.offsets = offsets;
    }

    internal static GLCBuffer FromDynamic(object constantBuffer)
        => new(Fields.Read<byte[]>(constantBuffer, "_buffer").Length,
            Fields.Read<string>(constantBuffer, "_name"),
            Fields.Read<int[]>(constantBuffer, "_parameters"),
            Fields.Read<int[]>(constantBuffer, "_offsets"));

    internal void Update(GLShader.Parameter[] shaderParameters)
    {
        for (var i = 0; i < parameters.Length; i++)
        {
            var parameter = shaderParameters[parameters[i]];
            if (parameter.StateKey < stateKey)
                continue;

            Write(offsets[i], parameter);
            version++;
        }

        stateKey = GLShader.Parameter.NextStateKey;
    }

    internal unsafe void PlatformApply(GLShaderProgram program)
    {
        var uniform = (program, name);
        if (Uploaded.GetValueOrDefault(uniform) == (this, version))
            return;

        fixed (byte* bytes = buffer)
        {
            LyGLApi.Delegates.Uniform4(program.GetUniformLocation(name), buffer.Length / RegisterSize, (float*)bytes);
        }

        Uploaded[uniform] = (this, version);
    }

    /// <summary>
    /// Returns the registers used. Arrays and structs write their elements one after the other;
    /// a matrix is stored by MonoGame a column after the other, so each column takes a register.
    /// </summary>
    private int Write(int offset, GLShader.Parameter parameter)
    {
        if (parameter.Elements.Length > 0)
        {
            var used = 0;
            foreach (var element in parameter.Elements)
                used += Write(offset + used * RegisterSize, element);
            return used;
        }

        if (parameter.Data is not Array data)
            return 0;

        var monoGameParam = parameter.MonoGameParam;
        var matrix = monoGameParam.ParameterClass == EffectParameterClass.Matrix;
        var registers = matrix ? monoGameParam.ColumnCount : monoGameParam.RowCount;
        var rowBytes = (matrix ? monoGameParam.RowCount : monoGameParam.ColumnCount) * ElementSize;

        for (var row = 0; row < registers; row++)
            Buffer.BlockCopy(data, row * rowBytes, buffer, offset + row * RegisterSize, rowBytes);

        return registers;
    }
}
