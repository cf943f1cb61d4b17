/*
 * Wraps one OpenGL buffer with a fixed element count and byte size. It routes creation and uploads
 * through LyBackend.Threading, so the GL calls run on the main thread. With the default
 * MainThreadHook that happens at once on the main thread, and otherwise the work is queued until
 * Update. Reads map the buffer, copy its bytes out and unmarshal them into elements. Subclasses
 * can validate the element type through CheckDataType.
 */
using System.Buffers;
using System.Runtime.InteropServices;

using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using Solteto.Backend.Render;
using Solteto.Backend.Util;

using Microsoft.Xna.Framework.Graphics;

namespace Solteto.Backend;

public abstract class GLBuffer : GLResource
{

    public readonly int    Count;
    public readonly long   Size;
    public readonly BufferType BufferType;
    public readonly BufferUsage   BufferUsage;

    public Type DataType { get; internal set; } = null!;

    private readonly int elementSize;

    public GLBuffer(BufferType bufferType, int elementSize, int elementCount, BufferUsage bufferUsage = BufferUsage.WriteOnly, nint data = 0)
    {
        BufferType = bufferType; 
        Count = elementCount;
        // The product is taken in int and then widened to long. For example, a 12-byte stride
        // times 100 elements gives 1200.
        Size = elementSize * elementCount;
        BufferUsage = bufferUsage;

        this.elementSize = elementSize;

        // Uploading the initial data is deferred to the main thread. A data value of 0 means no
        // initial contents are passed.
        LyBackend.Threading.SubmitToMainThread(() => Initialize(data));
    }

    private void Initialize(nint data)
    {
        // An ID above zero means the GL buffer already exists, so a repeated run creates nothing.
        if(ID > 0) return;
        
        ID = LyGLApi.GenerateBuffers(1);
        Bind();
        LyGLApi.BufferData(this, data, null, BufferUsageHint.StaticDraw);
    }

    /// <summary>
    /// Slices the array before uploading. Without a length, the slice runs to the array's end; a
    /// 10-element array with dataOffset 4 uploads 6 elements. AsMemory throws if the slice falls
    /// outside the array.
    /// </summary>
    public void SetData<T>(T[] data, int bufferOffset = 0, int dataOffset = 0, int? length = null)
        where T : struct
        => SetData<T>(data.AsMemory(dataOffset, length ?? data.Length - dataOffset), bufferOffset);
    
    public void SetDataUnchecked<T>(T[] data, int bufferOffset = 0, int dataOffset = 0, int? length = null)
        where T : struct
        => SetDataUnchecked<T>(data.AsMemory(dataOffset, length ?? data.Length - dataOffset), bufferOffset);

    /// <summary>
    /// The memory is captured by the closure. If the call is queued, the upload reads the array as
    /// it stands when Update runs, not as it was at this call.
    /// </summary>
    public void SetData<T>(ReadOnlyMemory<T> data, int bufferOffset = 0)
        where T : struct
        => LyBackend.Threading.SubmitToMainThread(() => SetData(data, bufferOffset, regenerate: false, checkSize: true));
    
    /// <summary>
    /// Same as SetData but skips CheckDataType, so elements of any size are written.
    /// </summary>
    public void SetDataUnchecked<T>(ReadOnlyMemory<T> data, int bufferOffset = 0)
        where T : struct
        => LyBackend.Threading
            .SubmitToMainThread(() => SetData(data, bufferOffset, regenerate: false, checkSize: false));

    internal void Bind()
        => LyGLApi.BindBuffer(this);

    protected virtual void CheckDataType<T>()
    {
    }

    /// <summary>
    /// Runs on the main thread and writes data into the buffer. DataType afterwards holds the last
    /// type written.
    /// </summary>
    private void SetData<T>(ReadOnlyMemory<T> data, int bufferOffset, bool regenerate, bool checkSize = true)
        where T : struct
    {
        if (checkSize) CheckDataType<T>();

        // The buffer is bound first, as in Initialize, before the buffer calls.
        Bind();
        using MemoryHandle handle = data.Pin();
        if (regenerate)
        {
            LyGLApi.BufferData(this, handle.IntPtr(), null, BufferUsageHint.StaticDraw);
            return;
        }
        else
        {
            // The offset is scaled by the buffer's own element size, but the length uses the
            // marshaled size of T. For example, a 4-byte index buffer with bufferOffset 3 and five
            // ints writes 20 bytes starting at byte 12.
            LyGLApi.BufferSubData(this, handle.IntPtr(), bufferOffset * elementSize, data.Length * Marshal.SizeOf<T>());
        }

        DataType = typeof(T);
    }

    /// <summary>
    /// Throws NotSupportedException for WriteOnly buffers. It must be called on the main thread,
    /// because it returns the data directly instead of queuing.
    /// </summary>
    public virtual T[] GetData<T>(int? count = null, int offset = 0) where T : struct
    {
        if(BufferUsage == BufferUsage.WriteOnly)
            throw new NotSupportedException("Cannot retrieve data of WriteOnly buffer!");
        
        LyBackend.Threading.AssertIsMainThread();

        Bind();

        nint ptr = LyGLApi.Delegates.MapBuffer(BufferType, BufferAccess.ReadOnly);

        // Without a count, all Count elements are read using the buffer's element size. With a
        // count, the stride becomes the marshaled size of T; count 2 with T as int reads 8 bytes.
        int elementCount = Count, elementSizeInBytes = elementSize;
        if (count != null)
        {
            elementCount = count.Value;
            elementSizeInBytes = Marshal.SizeOf<T>();
        }
        
        // The offset counts elements of the chosen stride, not bytes.
        ptr = new nint(ptr.ToInt64() + offset * elementSizeInBytes);
        
        byte[] byteData = new byte[elementCount * elementSizeInBytes];
        Marshal.Copy(ptr, byteData, 0, byteData.Length);
        
        // The copied bytes are pinned so each element can be unmarshalled from a fixed address,
        // one stride at a time.
        GCHandle handle = GCHandle.Alloc(byteData, GCHandleType.Pinned);
        T[] data = new T[elementCount];

        try
        {
            nint dataPtr = handle.AddrOfPinnedObject();
            for (int i = 0; i < elementCount; i++)
            {
                data[i] = (T)Marshal.PtrToStructure(dataPtr, typeof(T))!;
                dataPtr = new nint(dataPtr.ToInt64() + elementSizeInBytes);
            }
        }
        finally
        {
            handle.Free();
        }

        // The buffer is unmapped only after every element has been copied into managed memory.
        LyGLApi.Delegates.UnmapBuffer(BufferType);
        
        return data;
    }
}
