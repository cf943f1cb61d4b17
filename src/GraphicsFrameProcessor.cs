using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using Solteto.Backend.Render;

namespace Solteto.Backend;

/// <summary>
/// Processes graphics frames
/// </summary>
public class GraphicsFrameProcessor
{

    [Flags]
    private enum DirtyFlag
    {
        None            = 0,
        VertexBuffer    = 1 << 0,
        IndexBuffer     = 1 << 1,
        All = (1 << 30) - 1,
    }

    private DirtyFlag dirty = DirtyFlag.All;
    public readonly int MaxVertexBuffers;
    
    
    
    private readonly VBO[] vertexBuffers;
    private IBO indexBuffer = null!;

    public IBO IndexBuffer
    {
        get => indexBuffer;
        set => SetIndexBuffer(value);
    }

    /// <summary>
    /// Processes graphics frames
    /// </summary>
    public GraphicsFrameProcessor()
    {
        LyGLApi.Delegates.GetInteger(GetPName.MaxVertexAttribs, out MaxVertexBuffers);
        vertexBuffers = new VBO[MaxVertexBuffers];
    }

    /// <summary>
    /// Set the vertex buffer that'll be processed
    /// </summary>
    /// <param name="vertexBuffers">Vertex buffers</param>
    /// <exception cref="ArgumentException">Too many vertex buffers</exception>
    public void SetVertexBuffer(params VBO[] vertexBuffers)
    {
        if (vertexBuffers.Length == 0)
            return;
        
        if(vertexBuffers.Length > MaxVertexBuffers)
            throw new ArgumentException($"Maximum number of vertex buffers is {MaxVertexBuffers}");

        for (int i = 0; i < vertexBuffers.Length; i++)
        {
            VBO cached = this.vertexBuffers[i];
            VBO update = vertexBuffers[i];
            if (cached != update)
            {
                this.vertexBuffers[i] = update;
                dirty |= DirtyFlag.VertexBuffer;
            }
        }
    }

    /// <summary>
    /// Sets the index buffer for the next draw calls
    /// </summary>
    /// <param name="indexBuffer">the IBO</param>
    public void SetIndexBuffer(IBO indexBuffer)
    {
        this.indexBuffer = indexBuffer;
        dirty |= DirtyFlag.IndexBuffer;
    }

    /// <summary>
    /// Uses current buffers to call a draw request.
    /// </summary>
    public void Draw()
    {
        if (dirty.HasFlag(DirtyFlag.VertexBuffer))
            Frame.SetVertexBuffers(vertexBuffers.Where(buffer => buffer is not null).ToArray());

        if (dirty.HasFlag(DirtyFlag.IndexBuffer))
            Frame.IndexBuffer = indexBuffer;

        dirty = DirtyFlag.None;
        Frame.DrawElementsIndexed(GLPrimitiveType.Triangles, indexBuffer.Count / 3);
    }
    
}
