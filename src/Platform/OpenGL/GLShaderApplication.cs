/*
 * Holds one pass of a GLShader: its vertex and pixel units, its render states and the pairing of
 * their constant buffers. Apply fetches or links the matching program from a cache shared by all
 * applications and activates it only when it differs from the caller's current program. It then
 * uploads the position fixup uniform and refreshes and applies the constant buffers listed in the
 * caller's array. The count of listed buffers is static and shared by every application.
 */
using Solteto.Backend.Render;
using Solteto.Backend.Util;

using Microsoft.Xna.Framework.Graphics;

namespace Solteto.Backend.Platform.OpenGL;

internal class GLShaderApplication
{
    private GLShader shader;
    internal readonly GLShaderUnit VertexShader;
    internal readonly GLShaderUnit PixelShader;
    internal readonly BlendState BlendState;
    internal readonly DepthStencilState DepthStencilState;
    internal readonly RasterizerState RasterizerState;
    /// <summary>
    /// Shared across all applications; Apply reads it to know how many leading slots of the
    /// caller's array are valid.
    /// </summary>
    private static int usedConstantBuffers;
    private readonly ConstantBufferData[] bufferData;
    
    public GLShaderApplication(GLShader shader, GLShaderUnit vertexShader, GLShaderUnit pixelShader, BlendState blendState,
        DepthStencilState depthStencilState, RasterizerState rasterizerState)
    {
        this.shader = shader;
        VertexShader = vertexShader;
        PixelShader = pixelShader;
        BlendState = blendState;
        DepthStencilState = depthStencilState;
        RasterizerState = rasterizerState;
        bufferData = CreateConstantBufferData(this.shader, vertexShader, pixelShader);
    }

    internal IEnumerable<GLShader.Parameter> Parameters => shader.ShaderParameters;
    
    internal DictionaryView<int, GLShaderUnit.SamplerInfo> Samplers => new([VertexShader.Samplers, PixelShader.Samplers]);

    internal bool Apply(ref GLShaderProgram currentProgram, ConstantBufferData[] constantBuffers, bool shaderDirty)
    {
        var program = ShaderProgramCache.GetProgram(VertexShader, PixelShader);
        var newProgram = currentProgram != program;
        if (newProgram)
        {
            program.Activate();
        }
        currentProgram = program;

        UniformLocationFix(program.GetUniformLocation("posFixup"));

        // Rebuilds the caller's buffer list when the program changed, when no count is recorded
        // yet, or when the caller asks; otherwise the slots from the previous Apply are reused.
        var recalculationRequired = newProgram || usedConstantBuffers == 0;
        if(recalculationRequired || shaderDirty)
        {
            // Cleared first so that slots past this pass's count keep no entries from an earlier
            // pass.
            Array.Clear(constantBuffers);
            usedConstantBuffers = SetCBuffers(constantBuffers);
        }

        var buffersRemaining = usedConstantBuffers;
        // Runs min(shader.Buffers.Length, usedConstantBuffers) times; for example, 3 effect
        // buffers and 2 used slots visit slots 0 and 1.
        for (var i = 0; i < shader.Buffers.Length && buffersRemaining-- > 0; ++i)
        {
            var buffer = constantBuffers[i];
            if(!buffer.InUse)
                continue;
            
            // Update runs before Apply so the program receives current parameter values.
            buffer.Update(shader);
            buffer.Apply(program);
        }

        return newProgram;
    }

    /// <summary>
    /// The caller's array must hold at least bufferData.Length slots; the return value is that
    /// count.
    /// </summary>
    internal int SetCBuffers(ConstantBufferData[] constantBuffers)
    {
        for (var i = 0; i < bufferData.Length; ++i)
        {
            constantBuffers[i] = bufferData[i];
        }
        
        return bufferData.Length;
    }

    private static ConstantBufferData[] CreateConstantBufferData(GLShader shader, GLShaderUnit vertexShader,
        GLShaderUnit pixelShader)
    {
        var vIndices = vertexShader.BufferIndices;
        var pIndices = pixelShader.BufferIndices;
        // Slot i pairs the i-th vertex buffer with the i-th pixel buffer, null where one side has
        // fewer. Vertex indices [0, 2] and pixel [1] give slot 0 = (Buffers[0], Buffers[1]) and
        // slot 1 = (Buffers[2], null).
        var totalLength = Math.Max(vIndices.Length, pIndices.Length);
        var data = new ConstantBufferData[totalLength];
        for (var i = 0; i < totalLength; ++i)
        {
            GLCBuffer vertexBuffer = null;
            GLCBuffer pixelBuffer = null;
            if (i < vIndices.Length)
                vertexBuffer = shader.Buffers[vIndices[i]];
            if(i < pIndices.Length)
                pixelBuffer = shader.Buffers[pIndices[i]];
            
            data[i] = new ConstantBufferData(vertexBuffer, pixelBuffer);
        }

        return data;
    }

    private static readonly float[] PosFixup = new float[4];
    private static readonly GLShaderProgramCache ShaderProgramCache = new();

    /// <summary>
    /// Skipped when the program has no posFixup uniform. The first two entries stay 1; with
    /// half-pixel offset the last two are (63/64)/width and -(63/64)/height, so a width of 1280
    /// gives about 0.000769. The upload goes to the currently active program, which Apply has just
    /// set.
    /// </summary>
    private static void UniformLocationFix(int uniformLocation)
    {
        if (uniformLocation == -1)
            return;

        PosFixup[0] = 1;
        PosFixup[1] = 1;
        
        if(LyBackend.GraphicsDevice.UseHalfPixelOffset)
        {
            PosFixup[2] = (1.0f / 64f) * 63f / LyBackend.GraphicsDevice.Viewport.Width;
            PosFixup[3] = -(1.0f / 64f) * 63f / LyBackend.GraphicsDevice.Viewport.Height;
        }
        else
        {
            PosFixup[2] = 0;
            PosFixup[3] = 0;
        }

        unsafe
        {
            fixed (float* ptr = PosFixup)
            {
                LyGLApi.Delegates.Uniform4(uniformLocation, 1, ptr);
            }
        }
    }
}
