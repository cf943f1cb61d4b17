/*
 * Defines an index buffer whose element size is 2 bytes for SixteenBits and 4 for any other
 * IndexElementSize. Create pins the caller's data, passes its pointer to the base constructor for
 * the initial upload, and hands the pin to DisposeOf. Writes through the checked SetData require T
 * to marshal to exactly the index size. GetData copies the mapped bytes and reinterprets them as
 * T.
 */
using System.Buffers;
using System.Runtime.InteropServices;

using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using Solteto.Backend.Util;

using Microsoft.Xna.Framework.Graphics;

namespace Solteto.Backend;

public class IBO : GLBuffer
{

    public readonly IndexElementSize IndexElementSize;

    private readonly int elementSize;

    /// <summary>
    /// Without a length, the slice runs from offset to the array's end.
    /// </summary>
    public static IBO Create<T>(IndexElementSize indexElementSize, T[] data, int offset = 0, int? length = null, BufferUsage bufferUsage = BufferUsage.WriteOnly)
        => Create<T>(indexElementSize, data.AsMemory(offset, length ?? data.Length - offset), bufferUsage);

    public static IBO Create<T>(IndexElementSize indexElementSize, ReadOnlyMemory<T> data, BufferUsage bufferUsage = BufferUsage.WriteOnly)
    {
        MemoryHandle handle = data.Pin();
        // DataType is set in the initializer because the constructor does not record it.
        IBO ibo = new IBO(indexElementSize, data.Length, bufferUsage, handle.IntPtr())
        {
            DataType = typeof(T)
        };
        // Unpinned on the main thread after the upload, which may wait there for the next Update.
        LyBackend.Threading.DisposeOf(handle);
        return ibo;
    }
    
    public IBO(IndexElementSize indexElementSize, int indexCount, BufferUsage bufferUsage = BufferUsage.WriteOnly, nint data = 0) 
        : base(BufferType.IndexedElementArrayBuffer, SizeOf(indexElementSize), indexCount, bufferUsage, data)
    {
        IndexElementSize = indexElementSize;
        // Keeps its own copy of the index size so CheckDataType can compare against it.
        elementSize = SizeOf(indexElementSize);
    }

    /// <summary>
    /// Unlike the base version, this does not check BufferUsage or the calling thread. Both the
    /// offset and the stride are measured in the marshaled size of T.
    /// </summary>
    public override T[] GetData<T>(int? count = null, int offset = 0)
    {
        Bind();

        int typeSize = Marshal.SizeOf<T>();
        
        nint ptr = LyGLApi.Delegates.MapBuffer(BufferType, BufferAccess.ReadOnly);

        ptr = new nint(ptr.ToInt64() + offset * typeSize);
        
        int elementCount = count ?? Count;
        T[] data = new T[elementCount];

        // For byte, the mapped memory is copied straight into the result array.
        if (typeof(T) == typeof(byte))
        {
            byte[] bytes = data as byte[];
            Marshal.Copy(ptr, bytes!, 0, elementCount * typeSize);
        }
        else
        {
            // Other types go through a temporary byte array, then Buffer.BlockCopy. BlockCopy
            // accepts only arrays of primitive types; T as ushort with 6 elements copies 12 bytes.
            byte[] byteData = new byte[elementCount * typeSize];
            Marshal.Copy(ptr, byteData, 0, byteData.Length);

            Buffer.BlockCopy(byteData, 0, data, 0, elementCount * typeSize);
        }
        
        LyGLApi.Delegates.UnmapBuffer(BufferType);
        
        return data;
    }
    
    /// <summary>
    /// With SixteenBits, an int element (4 != 2) throws FormatException, while short or ushort
    /// passes.
    /// </summary>
    protected override void CheckDataType<T>()
    {
       int size = Marshal.SizeOf<T>(); 
       if(size != elementSize)
           throw new FormatException($"Type {nameof(T)} is not the correct size. ({size} != {elementSize})"); 
    }
    
    private static int SizeOf(IndexElementSize indexElementSize)
        => indexElementSize switch
        {
            IndexElementSize.SixteenBits => 2,
            _                            => 4,
        };
}
