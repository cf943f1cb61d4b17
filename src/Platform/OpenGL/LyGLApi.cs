/*
 * Exposes OpenGL calls as static methods that forward to one shared delegate table, turning engine
 * objects into raw GL names and targets. XNA vertex and index buffers give up their GL names
 * through reflection on private fields, while the engine's GL buffer, texture and shader wrappers
 * expose an ID directly. The clear methods also drive the frame's render-state props, switching
 * depth test and depth writes on and applying them before the GL clear. The display refresh rate
 * is read through SDL rather than GL.
 */
using System;
using System.Reflection;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using Solteto.Backend.Platform.Sdl;
using Solteto.Backend.Props;
using Solteto.Backend.Reflections;
using Solteto.Backend.Render;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Solteto.Backend.Platform.OpenGL;

public static class LyGLApi
{
    /// <summary>
    /// Every method calls through this table, so it must be filled before any wrapper is used; it
    /// is not readonly and can be replaced.
    /// </summary>
    internal static LyGLDelegates Delegates = new();

    /// <summary>
    /// The field lookups run once, when the type is initialised, and are then reused for every
    /// bind.
    /// </summary>
    private static readonly FieldInfo VertexBufferId = Fields.Find<VertexBuffer>("vbo");
    private static readonly FieldInfo IndexBufferId  = Fields.Find<IndexBuffer>("ibo");

    public static void BindBuffer(VertexBuffer vertexBuffer)
    {
        // Reads the GL buffer name held in the buffer's private field as an int and binds it as an
        // array buffer.
        Delegates.BindBuffer(BufferType.ArrayBuffer, Fields.Read<int>(vertexBuffer, VertexBufferId));
    }

    public static void BindBuffer(GLBuffer buffer)
    {
        Delegates.BindBuffer(buffer.BufferType, buffer.ID);
    }

    public static void BindBuffer(IndexBuffer indexBuffer)
    {
        Delegates.BindBuffer(BufferType.IndexedElementArrayBuffer, Fields.Read<int>(indexBuffer, IndexBufferId));
    }

    public static void BindTexture(TextureTarget target, int textureId)
    {
        Delegates.BindTexture.Invoke(target, textureId);
    }
    
    public static void BindTexture(GLTexture texture)
    {
        Delegates.BindTexture.Invoke(texture.TextureTarget, texture.ID);
    }

    public static void UnbindBuffer(BufferType bufferType)
    {
        // Binding name 0 leaves no buffer bound to that target.
        Delegates.BindBuffer(bufferType, 0);
    }
    
    public static int GetRefreshRate()
    {
        // Gets the display index of the SDL window, then asks for that display's current mode.
        LySdl.Display.GetCurrentDisplayMode.Invoke(LySdl.Display.GetWindowDisplayIndex.Invoke(LySdl.SdlHandle), out var info);
        return info.RefreshRate;
    }
    
    internal static void BufferData(GLBuffer buffer, IntPtr data, long? size = null, BufferUsageHint hint = BufferUsageHint.StaticDraw)
    {
        // With size null the whole buffer is allocated, so a 4096-byte buffer gets 4096 bytes of
        // storage.
        Delegates.BufferData(buffer.BufferType, new IntPtr(size ?? buffer.Size), data, hint);
    }

    internal static void BufferSubData(GLBuffer buffer, IntPtr data, long offset = 0, long? size = null)
    {
        // With size null the write runs to the end of the buffer: Size 1024 and offset 256 give
        // 768 bytes.
        var targetSize = size ?? (buffer.Size - offset);
        Delegates.BufferSubData(buffer.BufferType, new IntPtr(offset), new IntPtr(targetSize), data);
    }

    public static void DeleteBuffer(GLBuffer buffer)
    {
        var id = buffer.ID;
        // The ID is copied into a local because DeleteBuffers takes it by ref; buffer.ID itself is
        // left unchanged.
        Delegates.DeleteBuffers(1, ref id);
    }

    public static void DrawElementsIndexed(GLPrimitiveType primitiveType, int count, DrawElementsType elementType, IntPtr offset = 0)
    {
        Delegates.DrawElements(primitiveType, count, elementType, offset);
    }

    /// <summary>
    /// Non-indexed draw: DrawArrays takes the first vertex before the count, so offset and count
    /// are passed in that order.
    /// </summary>
    public static void DrawElements(GLPrimitiveType primitiveType, int count, int offset = 0)
    {
        Delegates.DrawArrays(primitiveType, offset, count);
    }

    public static int GenerateBuffers(int count = 1)
    {
        Delegates.GenBuffers(count, out var id);
        return id;
    }

    public static int GenerateTextures(int count = 1)
    {
        Delegates.GenTextures.Invoke(count, out var id);
        return id;
    }

    /// <summary>
    /// Picks the delete call by the resource's runtime type; any type other than a shader program
    /// or buffer throws.
    /// </summary>
    public static void Delete(GLResource resource)
    {
        switch (resource)
        {
            case GLShaderProgram program:
                DeleteShaderProgram(program);
                return;
            
            case GLBuffer buffer:
                DeleteBuffer(buffer);
                return;
           
            default:
                throw new ArgumentOutOfRangeException(nameof(resource));
        }
    }

    public static void GenerateMipMaps(GenerateMipmapTarget target)
    {
        Delegates.GenerateMipmap.Invoke(target);
    }

    public static void TexImage2D(TextureTarget target, int level, PixelInternalFormat internalFormat, int width, int height, int border, PixelFormat format, PixelType pixelType, IntPtr data)
    {
        Delegates.TexImage2D.Invoke(target,level, internalFormat, width, height, border, format, pixelType, data);
    }

    public static void CompressedTexImage2D(TextureTarget target, int level, PixelInternalFormat internalFormat, int width, int height, int border, int size, nint data)
    {
        Delegates.CompressedTexImage2D.Invoke(target,level, internalFormat, width, height, border, size, data);

    }

    public static void GetTexImage2D<T>(GLTexture glTexture, int level, PixelFormat format, PixelType type, T[] pixels) where T: struct
    {
        Delegates.GetTexImage(glTexture.TextureTarget, level, format, type, pixels);
    }

    public static void GetCompressedTexImage2D<T>(GLTexture glTexture, int level, T[] pixels) where T: struct
    {
        Delegates.GetCompressedTexImage(glTexture.TextureTarget, level, pixels);
    }

    
    public static void TexParameter(TextureTarget target, TextureParameterName parameterName, int value)
    {
        Delegates.TexParameter(target, parameterName, value);
    }

    public static void PixelStore(PixelStoreParameter pixelStoreParameter, int size)
    {
        Delegates.PixelStore(pixelStoreParameter, size);
    }

    public static void Finish()
    {
        Delegates.Finish();
    }

    public static void Clear(Color color)
    {
        // Byte channels become 0–1 floats; for example, 128 becomes about 0.502.
        Delegates.ClearColor(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
        
        // glClear writes depth only while the depth mask is on, so the props must enable depth
        // writes first.
        Frame.Props.DepthTest.Enabled = true;
        Frame.Props.DepthBufferWrite.Enabled = true;
        // glClear is clipped by the scissor box, so turning scissor off lets this overload clear
        // the whole framebuffer.
        Frame.Props.Scissor.Enabled = false;
        Frame.Props.Apply(false);
        // Clears the colour, depth and stencil buffers together.
        Delegates.Clear.Invoke(ClearBufferMask.DepthBufferBit | ClearBufferMask.StencilBufferBit | ClearBufferMask.ColorBufferBit);
    }

    public static void Clear(Color color, Rectangle? rectangle)
    {
        // Snapshot of the current props, restored after the clear.
        var backup = Frame.Props.Clone();
        
        if (rectangle != null)
        {
            // Limits the clear to the rectangle; with null, the scissor state stays as it was.
            Frame.Props.Set(new ScissorProp(rectangle.Value));
        }

        Frame.Props.DepthTest.Enabled = true;
        Frame.Props.DepthBufferWrite.Enabled = true;
        Frame.Props.Apply(false);
        
        Delegates.ClearColor(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
        Delegates.Clear.Invoke(ClearBufferMask.DepthBufferBit | ClearBufferMask.StencilBufferBit | ClearBufferMask.ColorBufferBit);
        // Restores the snapshot and applies it again, so later draws see the state from before the
        // clear.
        Frame.Props.SetAll(backup);
        Frame.Props.Apply(false);
    }

    internal static void UseShaderProgram(GLShaderProgram shaderProgram)
    {
        Delegates.UseProgram.Invoke(shaderProgram.ID);
    }

    internal static bool CreateShaderProgram(GLShaderUnit vertexShader, GLShaderUnit pixelShader, out int id)
    {
        // The program is created and both units are attached before linking.
        id = Delegates.CreateProgram();
        
        Delegates.AttachShader(id, vertexShader.Handle);
        Delegates.AttachShader(id, pixelShader.Handle);
            
        Delegates.LinkProgram(id);
            
        Delegates.GetProgram(id, GetProgramParameterName.LinkStatus, out var status);
            
        // A nonzero link status means the link succeeded.
        if (status != 0)
        {
            return true;
        }
            
        // When linking fails, both shaders are detached and false is returned; id still holds the
        // new program name.
        Delegates.DetachShader(id, vertexShader.Handle);
        Delegates.DetachShader(id, pixelShader.Handle);
        return false;
    }

    internal static void DeleteShaderProgram(GLShaderProgram program)
    {
        Delegates.DeleteProgram(program.ID);
    }

    internal static void Enable(EnableCap cap)
    {
        Delegates.Enable.Invoke(cap);
    }

    internal static void Disable(EnableCap cap)
    {
        Delegates.Disable.Invoke(cap);
    }

    internal static int GetInteger(GetPName pName)
    {
        Delegates.GetInteger(pName, out var i);
        return i;
    }
    
    public static GLErrorCode Error()
    {
        // Returns the error code GL currently reports.
        return Delegates.GetError.Invoke();
    }
}
