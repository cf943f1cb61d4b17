/*
 * Records the vertex buffer assigned to each input slot, which slots were assigned in the current
 * round, and the last GL binding made for each slot. Frame assigns buffers through the indexer,
 * then compares and updates Bindings while drawing. Frame then calls UnbindUnused, and the next
 * assignment after that starts a fresh set of used slots.
 */
using System;
using System.Collections.Generic;
using Solteto.Backend.Platform;
using Solteto.Backend.Platform.OpenGL;

namespace Solteto.Backend.Render;

internal class VertexBuffers
{
    internal int MaxBufferIndex;
    private int lastMaxBufferIndex;

    internal readonly VBO[] vertexBufferArray = new VBO[Compatibilities.MaxVertexBuffers];
    internal readonly BindingData[] Bindings = new BindingData[Compatibilities.MaxVertexBuffers];

    internal readonly HashSet<int> DirtyVertexBuffers = new HashSet<int>();
    internal readonly HashSet<int> SetVertexBuffers = new HashSet<int>();

    internal bool IsDirty { get; private set; } = true;

    private bool awaitingClear;

    public VertexBuffers()
    {
        for (int i = 0; i < Bindings.Length; i++)
        {
            // An ID of -1 makes the first comparison in Frame differ from any buffer with another
            // ID, which forces an initial bind.
            Bindings[i].ID = -1;
        }
    }

    public int Length => vertexBufferArray.Length;

    public void SetVertexBuffer(int index, VBO vertexBuffer)
    {
        // The used-slot set is cleared lazily. If no buffer is assigned between two draws, the
        // previous set is reused as it is.
        if (awaitingClear)
        {
            SetVertexBuffers.Clear();
            awaitingClear = false;
        }

        // Re-assigning the same buffer only marks the slot as used and doesn't make the whole set
        // dirty.
        if (vertexBufferArray[index] == vertexBuffer)
        {
            SetVertexBuffers.Add(index);
            vertexBufferArray[index] = vertexBuffer;

            return;
        }

        SetVertexBuffers.Add(index);

        IsDirty = true;
        vertexBufferArray[index] = vertexBuffer;
        MaxBufferIndex = Math.Max(index, MaxBufferIndex);
        DirtyVertexBuffers.Add(index);
    }

    /// <summary>
    /// Bookkeeping only; no GL calls are made. Once IsDirty is cleared, later draws rebind a slot
    /// only when its binding differs.
    /// </summary>
    internal void UnbindUnused()
    {
        awaitingClear = true;
        DirtyVertexBuffers.Clear();
        lastMaxBufferIndex = MaxBufferIndex;
        MaxBufferIndex = 0;
        IsDirty = false;
    }

    internal record struct BindingData(nint VertexOffset, GLShaderUnit.VertexAttributeElements AttributeElements, int InstanceFrequency, int ID)
    {
        public void Set(VBO buffer, GLShaderUnit.VertexAttributeElements attributeElements, nint offset)
        {
            this.VertexOffset = offset;
            this.AttributeElements = attributeElements;
            this.InstanceFrequency = buffer.InstanceFrequency;
            this.ID = buffer.ID;

            // BindingData is a value type, so the buffer receives a copy of the updated binding.
            buffer.BindingData = this;
        }
    }

    public VBO this[int index]
    {
        get => vertexBufferArray[index];
        set => SetVertexBuffer(index, value);
    }
}
