using System.Buffers;
using System.Diagnostics;

using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using static Solteto.Backend.Render.VertexBuffers;
using Solteto.Backend.Util;

using Microsoft.Xna.Framework.Graphics;

namespace Solteto.Backend;

[DebuggerDisplay("{" + nameof(DebugDisplay) + "}")]
public class VBO : GLBuffer
{
    public readonly VertexDeclaration VertexDeclaration;

    /// <summary>
    /// Data used for internal binding
    /// </summary>
    internal BindingData BindingData;

    /// <summary>
    /// Data offset
    /// </summary>
    public int Offset { get; set; } = 0;
    
    /// <summary>
    /// Instance freq
    /// </summary>
    public int InstanceFrequency { get; set; } = 0;
    
    /// <summary>
    /// Wrapper creation function for creating a VBO from a VertexDeclaration & value array
    /// </summary>
    /// <param name="vertexDeclaration">vertex</param>
    /// <param name="data">value array</param>
    /// <param name="offset">array offset</param>
    /// <param name="length">optional length</param>
    /// <param name="bufferUsage">write or both</param>
    /// <typeparam name="T">value type</typeparam>
    /// <returns>generated VBO</returns>
    public static VBO Create<T>(VertexDeclaration vertexDeclaration, T[] data, int offset = 0, int? length = null, BufferUsage bufferUsage = BufferUsage.None)
        => Create<T>(vertexDeclaration, data.AsMemory(offset, length ?? data.Length - offset), bufferUsage);

    /// <summary>
    /// Wrapper creation function for creating a VBO from a VertexDeclaration & value array
    /// </summary>
    /// <param name="vertexDeclaration">vertex</param>
    /// <param name="data">value array</param>
    /// <param name="bufferUsage">write or both</param>
    /// <typeparam name="T">value type</typeparam>
    /// <returns>generated VBO</returns>
    public static VBO Create<T>(VertexDeclaration vertexDeclaration, ReadOnlyMemory<T> data, BufferUsage bufferUsage = BufferUsage.None)
    {
        MemoryHandle handle = data.Pin();
        VBO vbo = new VBO(vertexDeclaration, data.Length, bufferUsage, handle.IntPtr())
        {
            DataType = typeof(T)
        };
        // Unpinned on the main thread after the upload, which may wait there for the next Update.
        LyBackend.Threading.DisposeOf(handle);
        return vbo;
    }

    /// <summary>
    /// A VBO instance.
    /// </summary>
    /// <param name="vertexDeclaration">The instances VertexDeclaration</param>
    /// <param name="count">Element count.</param>
    /// <param name="bufferUsage">The instances BufferUsage</param>
    /// <param name="data">Data to prepopulate with <i>(NOT INDEXED)</i></param>
    public VBO(VertexDeclaration vertexDeclaration, int count, BufferUsage bufferUsage = BufferUsage.None, nint data = 0) 
        : base(BufferType.ArrayBuffer, vertexDeclaration.VertexStride, count, bufferUsage, data)
    {
        VertexDeclaration = vertexDeclaration;
    }

    public override void Dispose()
    {
        base.Dispose();
        GC.SuppressFinalize(this);
    }

    protected override bool PropertyEquals(GLResource other)
    {
        if (other is not VBO vbo)
            return false;
        return base.PropertyEquals(other) 
               && vbo.Offset == Offset
               && vbo.InstanceFrequency == InstanceFrequency;
    }

    private string DebugDisplay => 
        $"VBO (Type: {DataType}, Declaration: {string.Join(",", VertexDeclaration.GetVertexElements().Select(e => $"{e.VertexElementUsage}{e.UsageIndex}"))}, Usage: {BufferUsage})";
    
    
}
