/*
 * One delegate per OpenGL entry point that the backend calls. LoadEntryPoints binds each through
 * SDL_GL_GetProcAddress on the game's GL context, so it runs once that context exists.
 */
using System.Runtime.InteropServices;
using System.Text;

using Solteto.Backend.Platform.OpenGL.Enumeration;
using Solteto.Backend.Platform.Sdl;
using Solteto.Backend.Util;

namespace Solteto.Backend.Platform.OpenGL;

/// <summary>
/// The delegate fields start as null, and only LoadEntryPoints sets them, so calling one before
/// that throws a NullReferenceException. Enum parameters have int as their underlying type and so
/// cross to GL as 32-bit values. nint carries GL's pointer-sized sizes, offsets and addresses.
/// </summary>
internal unsafe class LyGLDelegates
{
    internal delegate void ActiveTextureDelegate(TextureUnit texture);
    internal delegate void AttachShaderDelegate(int program, int shader);
    internal delegate void BindBufferDelegate(BufferType target, int buffer);
    internal delegate void BindTextureDelegate(TextureTarget target, int texture);
    internal delegate void BlendEquationSeparateDelegate(BlendEquationMode modeRgb, BlendEquationMode modeAlpha);
    internal delegate void BlendFuncSeparateDelegate(BlendingFactor srcRgb, BlendingFactor dstRgb, BlendingFactor srcAlpha, BlendingFactor dstAlpha);
    /// <summary>
    /// size is a byte count and data the address of the bytes to copy. For example, four
    /// VertexPositionColor vertices of 16 bytes each give a size of 64.
    /// </summary>
    internal delegate void BufferDataDelegate(BufferType target, nint size, nint data, BufferUsageHint usage);
    /// <summary>
    /// The size bytes at data are written into the bound buffer starting at byte offset, and the
    /// rest of the buffer is left as it was.
    /// </summary>
    internal delegate void BufferSubDataDelegate(BufferType target, nint offset, nint size, nint data);
    internal delegate void ClearDelegate(ClearBufferMask mask);
    internal delegate void ClearColorDelegate(float red, float green, float blue, float alpha);
    /// <summary>
    /// imageSize is the byte length of the compressed block data at data, not a count of texels.
    /// </summary>
    internal delegate void CompressedTexImage2DDelegate(TextureTarget target, int level, PixelInternalFormat internalFormat, int width, int height, int border, int imageSize, nint data);
    internal delegate int CreateProgramDelegate();
    internal delegate void CullFaceDelegate(GLFaceMode mode);
    /// <summary>
    /// ref int gives GL the address of one int, so this signature fits deleting a single buffer
    /// name with n equal to 1.
    /// </summary>
    internal delegate void DeleteBuffersDelegate(int n, ref int buffers);
    internal delegate void DeleteProgramDelegate(int program);
    internal delegate void DepthFuncDelegate(DepthFunction func);
    /// <summary>
    /// GLboolean is one byte, so the flag is marshalled as U1 and not as the default four-byte
    /// BOOL.
    /// </summary>
    internal delegate void DepthMaskDelegate([MarshalAs(UnmanagedType.U1)] bool flag);
    internal delegate void DetachShaderDelegate(int program, int shader);
    internal delegate void DisableDelegate(EnableCap cap);
    internal delegate void DisableVertexAttribArrayDelegate(int index);
    internal delegate void DrawArraysDelegate(GLPrimitiveType mode, int first, int count);
    /// <summary>
    /// When an element buffer is bound, indices is a byte offset into it, and type gives the size
    /// of each index.
    /// </summary>
    internal delegate void DrawElementsDelegate(GLPrimitiveType mode, int count, DrawElementsType type, nint indices);
    internal delegate void EnableDelegate(EnableCap cap);
    internal delegate void EnableVertexAttribArrayDelegate(int index);
    internal delegate void FinishDelegate();
    internal delegate void FrontFaceDelegate(FrontFaceDirection mode);
    /// <summary>
    /// out int receives a single generated name, so n equal to 1 is the only count this signature
    /// can hold.
    /// </summary>
    internal delegate void GenBuffersDelegate(int n, out int buffers);
    internal delegate void GenTexturesDelegate(int n, out int textures);
    internal delegate void GenerateMipmapDelegate(GenerateMipmapTarget target);
    /// <summary>
    /// The name is marshalled as a null-terminated native string, and GL returns -1 when the
    /// program has no active attribute of that name.
    /// </summary>
    internal delegate int GetAttribLocationDelegate(int program, string name);
    internal delegate void GetCompressedTexImageDelegate(TextureTarget target, int level, nint pixels);
    internal delegate GLErrorCode GetErrorDelegate();
    /// <summary>
    /// Matches glGetIntegerv with one int written back, which is enough for the scalar limits in
    /// GetPName.
    /// </summary>
    internal delegate void GetIntegerDelegate(GetPName pName, out int data);
    internal delegate void GetProgramDelegate(int program, GetProgramParameterName pName, out int parameter);
    /// <summary>
    /// GL writes at most bufSize bytes into infoLog, and length receives the count written, not
    /// counting the terminator.
    /// </summary>
    internal delegate void GetProgramInfoLogDelegate(int program, int bufSize, out int length, byte[] infoLog);
    internal delegate void GetTexImageDelegate(TextureTarget target, int level, PixelFormat format, PixelType type, nint pixels);
    /// <summary>
    /// Returns -1 when the linked program has no active uniform of that name.
    /// </summary>
    internal delegate int GetUniformLocationDelegate(int program, string name);
    internal delegate void LinkProgramDelegate(int program);
    /// <summary>
    /// Returns the address of the mapped data store, which stays usable until UnmapBuffer is called
    /// for the same target.
    /// </summary>
    internal delegate nint MapBufferDelegate(BufferType target, BufferAccess access);
    internal delegate void PixelStoreDelegate(PixelStoreParameter pName, int param);
    internal delegate void PolygonModeDelegate(GLFaceMode face, PolygonFillType mode);
    internal delegate void PolygonOffsetDelegate(float factor, float units);
    internal delegate void ScissorDelegate(int x, int y, int width, int height);
    internal delegate void TexImage2DDelegate(TextureTarget target, int level, PixelInternalFormat internalFormat, int width, int height, int border, PixelFormat format, PixelType type, nint data);
    internal delegate void TexParameterDelegate(TextureTarget target, TextureParameterName pName, int param);
    internal delegate void Uniform1Delegate(int location, int value);
    /// <summary>
    /// count is the number of vec4 values, so value must point at count × 4 floats; GLCBuffer
    /// passes its byte length divided by 16.
    /// </summary>
    internal delegate void Uniform4Delegate(int location, int count, float* value);
    /// <summary>
    /// GL answers with a one-byte GLboolean, hence the U1 return; false means the store's contents
    /// became undefined while it was mapped.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate bool UnmapBufferDelegate(BufferType target);
    internal delegate void UseProgramDelegate(int program);
    /// <summary>
    /// A divisor of 0 advances the attribute once per vertex, and a divisor of N once every N
    /// instances.
    /// </summary>
    internal delegate void VertexAttribDivisorDelegate(int index, int divisor);
    /// <summary>
    /// stride is the byte distance from one vertex to the next, and pointer is a byte offset into
    /// the bound array buffer. For a 16-byte VertexPositionColor, position is at 0 and colour at
    /// 12.
    /// </summary>
    internal delegate void VertexAttribPointerDelegate(int index, int size, VertexAttribPointerType type, [MarshalAs(UnmanagedType.U1)] bool normalized, int stride, nint pointer);

    /// <summary>
    /// Each field is assigned once in LoadEntryPoints; null! keeps the nullable checker quiet until
    /// then.
    /// </summary>
    internal ActiveTextureDelegate ActiveTexture = null!;
    internal AttachShaderDelegate AttachShader = null!;
    internal BindBufferDelegate BindBuffer = null!;
    internal BindTextureDelegate BindTexture = null!;
    internal BlendEquationSeparateDelegate BlendEquationSeparate = null!;
    internal BlendFuncSeparateDelegate BlendFuncSeparate = null!;
    internal BufferDataDelegate BufferData = null!;
    internal BufferSubDataDelegate BufferSubData = null!;
    internal ClearDelegate Clear = null!;
    internal ClearColorDelegate ClearColor = null!;
    internal CompressedTexImage2DDelegate CompressedTexImage2D = null!;
    internal CreateProgramDelegate CreateProgram = null!;
    internal CullFaceDelegate CullFace = null!;
    internal DeleteBuffersDelegate DeleteBuffers = null!;
    internal DeleteProgramDelegate DeleteProgram = null!;
    internal DepthFuncDelegate DepthFunc = null!;
    internal DepthMaskDelegate DepthMask = null!;
    internal DetachShaderDelegate DetachShader = null!;
    internal DisableDelegate Disable = null!;
    internal DisableVertexAttribArrayDelegate DisableVertexAttribArray = null!;
    internal DrawArraysDelegate DrawArrays = null!;
    internal DrawElementsDelegate DrawElements = null!;
    internal EnableDelegate Enable = null!;
    internal EnableVertexAttribArrayDelegate EnableVertexAttribArray = null!;
    internal FinishDelegate Finish = null!;
    internal FrontFaceDelegate FrontFace = null!;
    internal GenBuffersDelegate GenBuffers = null!;
    internal GenTexturesDelegate GenTextures = null!;
    internal GenerateMipmapDelegate GenerateMipmap = null!;
    internal GetAttribLocationDelegate GetAttribLocation = null!;
    internal GetErrorDelegate GetError = null!;
    internal GetIntegerDelegate GetInteger = null!;
    internal GetProgramDelegate GetProgram = null!;
    internal GetUniformLocationDelegate GetUniformLocation = null!;
    internal LinkProgramDelegate LinkProgram = null!;
    internal MapBufferDelegate MapBuffer = null!;
    internal PixelStoreDelegate PixelStore = null!;
    internal PolygonModeDelegate PolygonMode = null!;
    internal PolygonOffsetDelegate PolygonOffset = null!;
    internal ScissorDelegate Scissor = null!;
    internal TexImage2DDelegate TexImage2D = null!;
    internal TexParameterDelegate TexParameter = null!;
    internal Uniform1Delegate Uniform1 = null!;
    internal Uniform4Delegate Uniform4 = null!;
    internal UnmapBufferDelegate UnmapBuffer = null!;
    internal UseProgramDelegate UseProgram = null!;
    internal VertexAttribDivisorDelegate VertexAttribDivisor = null!;
    internal VertexAttribPointerDelegate VertexAttribPointer = null!;

    /// <summary>
    /// These three take raw pointers or need sizing first, so they stay private behind the wrappers
    /// below.
    /// </summary>
    private GetCompressedTexImageDelegate getCompressedTexImage = null!;
    private GetProgramInfoLogDelegate getProgramInfoLog = null!;
    private GetTexImageDelegate getTexImage = null!;

    /// <summary>
    /// Each string must be the exact GL symbol for the delegate's signature; the suffixed forms
    /// such as glGetIntegerv, glPixelStorei, glUniform1i and glUniform4fv fix the argument types.
    /// The assignments run in order, so if an address comes back as zero,
    /// GetDelegateForFunctionPointer throws and every field after that one stays null.
    /// </summary>
    internal void LoadEntryPoints()
    {
        ActiveTexture = Load<ActiveTextureDelegate>("glActiveTexture");
        AttachShader = Load<AttachShaderDelegate>("glAttachShader");
        BindBuffer = Load<BindBufferDelegate>("glBindBuffer");
        BindTexture = Load<BindTextureDelegate>("glBindTexture");
        BlendEquationSeparate = Load<BlendEquationSeparateDelegate>("glBlendEquationSeparate");
        BlendFuncSeparate = Load<BlendFuncSeparateDelegate>("glBlendFuncSeparate");
        BufferData = Load<BufferDataDelegate>("glBufferData");
        BufferSubData = Load<BufferSubDataDelegate>("glBufferSubData");
        Clear = Load<ClearDelegate>("glClear");
        ClearColor = Load<ClearColorDelegate>("glClearColor");
        CompressedTexImage2D = Load<CompressedTexImage2DDelegate>("glCompressedTexImage2D");
        CreateProgram = Load<CreateProgramDelegate>("glCreateProgram");
        CullFace = Load<CullFaceDelegate>("glCullFace");
        DeleteBuffers = Load<DeleteBuffersDelegate>("glDeleteBuffers");
        DeleteProgram = Load<DeleteProgramDelegate>("glDeleteProgram");
        DepthFunc = Load<DepthFuncDelegate>("glDepthFunc");
        DepthMask = Load<DepthMaskDelegate>("glDepthMask");
        DetachShader = Load<DetachShaderDelegate>("glDetachShader");
        Disable = Load<DisableDelegate>("glDisable");
        DisableVertexAttribArray = Load<DisableVertexAttribArrayDelegate>("glDisableVertexAttribArray");
        DrawArrays = Load<DrawArraysDelegate>("glDrawArrays");
        DrawElements = Load<DrawElementsDelegate>("glDrawElements");
        Enable = Load<EnableDelegate>("glEnable");
        EnableVertexAttribArray = Load<EnableVertexAttribArrayDelegate>("glEnableVertexAttribArray");
        Finish = Load<FinishDelegate>("glFinish");
        FrontFace = Load<FrontFaceDelegate>("glFrontFace");
        GenBuffers = Load<GenBuffersDelegate>("glGenBuffers");
        GenTextures = Load<GenTexturesDelegate>("glGenTextures");
        GenerateMipmap = Load<GenerateMipmapDelegate>("glGenerateMipmap");
        GetAttribLocation = Load<GetAttribLocationDelegate>("glGetAttribLocation");
        getCompressedTexImage = Load<GetCompressedTexImageDelegate>("glGetCompressedTexImage");
        GetError = Load<GetErrorDelegate>("glGetError");
        GetInteger = Load<GetIntegerDelegate>("glGetIntegerv");
        GetProgram = Load<GetProgramDelegate>("glGetProgramiv");
        getProgramInfoLog = Load<GetProgramInfoLogDelegate>("glGetProgramInfoLog");
        getTexImage = Load<GetTexImageDelegate>("glGetTexImage");
        GetUniformLocation = Load<GetUniformLocationDelegate>("glGetUniformLocation");
        LinkProgram = Load<LinkProgramDelegate>("glLinkProgram");
        MapBuffer = Load<MapBufferDelegate>("glMapBuffer");
        PixelStore = Load<PixelStoreDelegate>("glPixelStorei");
        PolygonMode = Load<PolygonModeDelegate>("glPolygonMode");
        PolygonOffset = Load<PolygonOffsetDelegate>("glPolygonOffset");
        Scissor = Load<ScissorDelegate>("glScissor");
        TexImage2D = Load<TexImage2DDelegate>("glTexImage2D");
        TexParameter = Load<TexParameterDelegate>("glTexParameteri");
        Uniform1 = Load<Uniform1Delegate>("glUniform1i");
        Uniform4 = Load<Uniform4Delegate>("glUniform4fv");
        UnmapBuffer = Load<UnmapBufferDelegate>("glUnmapBuffer");
        UseProgram = Load<UseProgramDelegate>("glUseProgram");
        VertexAttribDivisor = Load<VertexAttribDivisorDelegate>("glVertexAttribDivisor");
        VertexAttribPointer = Load<VertexAttribPointerDelegate>("glVertexAttribPointer");
    }

    /// <summary>
    /// Pins pixels for the length of the call so GL can write into the array directly, and the
    /// using unpins it on return. The array must hold the whole level: a 4x4 level read as Rgba and
    /// UnsignedByte needs 64 bytes, which is 64 bytes or 16 ints.
    /// </summary>
    internal void GetTexImage<T>(TextureTarget target, int level, PixelFormat format, PixelType type, T[] pixels) where T : struct
    {
        using var handle = pixels.AsMemory().Pin();
        getTexImage(target, level, format, type, handle.IntPtr());
    }

    /// <summary>
    /// Pins the array the same way as GetTexImage; it must be at least as large in bytes as the
    /// level's compressed image.
    /// </summary>
    internal void GetCompressedTexImage<T>(TextureTarget target, int level, T[] pixels) where T : struct
    {
        using var handle = pixels.AsMemory().Pin();
        getCompressedTexImage(target, level, handle.IntPtr());
    }

    internal string GetProgramInfoLog(int program)
    {
        // InfoLogLength counts the terminator and is 0 when the program has no log.
        GetProgram(program, GetProgramParameterName.InfoLogLength, out var length);
        // Math.Max keeps the array at least one byte long, so GL always has somewhere to write
        // even for an empty log.
        var log = new byte[Math.Max(length, 1)];
        getProgramInfoLog(program, log.Length, out length, log);
        // Decodes only the byte count GL reports, which drops the terminator. A log of "link
        // failed" gives InfoLogLength 12, a 12-byte array, a returned length of 11 and an
        // 11-character string; an empty log gives "".
        return Encoding.UTF8.GetString(log, 0, length);
    }

    /// <summary>
    /// Looks up entryPoint through SDL for the current GL context and wraps the returned address in
    /// a delegate of type T.
    /// </summary>
    private static T Load<T>(string entryPoint) where T : Delegate
        => Marshal.GetDelegateForFunctionPointer<T>(LySdl.GetProcAddress(entryPoint));
}
