/*
 * Issues draw calls against process-wide GL state and applies only what changed since the previous
 * draw. Callers set Shader, IndexBuffer, vertex buffers and Props, then call a draw method.
 * DrawCommon checks the thread and shader, runs the shader hook, applies Props and binds the index
 * buffer. Each shader application then applies its own state before its own draw call. Dirty
 * flags, the last base vertex and the cached bindings in Textures and VertexBuffers let repeated
 * draws with unchanged state skip rebinding.
 */
namespace Solteto.Backend.Render;

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Platform;
using Platform.OpenGL;
using Platform.OpenGL.Enumeration;
using Props;
using Util;

public static class Frame
{
    /// <summary>
    /// The outer key is the program current at lookup time and the inner key is the declaration, so
    /// a layout is built once per pair and reused by every later draw.
    /// </summary>
    private static readonly Dictionary<GLShaderProgram, Dictionary<VertexDeclaration, GLShaderUnit.VertexAttributeElements>> ShaderVertexAttributeCache = new();
    private static readonly Textures Textures = new Textures();
    private static readonly VertexBuffers VertexBuffers = new VertexBuffers();
    private static readonly bool[] UsedVertexBufferAttributes = new bool[Compatibilities.MaxVertexBuffers];

    /// <summary>
    /// Default entries have null buffers and InUse false, because struct field initializers don't
    /// run for default values. The array is handed to each shader application on every apply.
    /// </summary>
    private static readonly ConstantBufferData[] ConstantBuffers = new ConstantBufferData[MaxConstantBuffers];
    /// <summary>
    /// Starts at int.MinValue so that the first draw with any real base vertex counts as a change
    /// and rebinds the vertex buffers.
    /// </summary>
    private static int lastBaseVertex = int.MinValue;
    /// <summary>
    /// Written by GLShaderApplication.Apply through a ref argument, and read by
    /// GetAttributeElements as the key for the layout cache.
    /// </summary>
    private static GLShaderProgram? shaderProgram;
    private static GLShader? shader;

    private static readonly bool SupportsInstancing = LyBackend.Compatibilities.CheckSupport(Compatibilities.Support.Instancing);

    public const int MaxConstantBuffers = 16;

    public static GLProps? Props { get; set; } = new GLProps();

    public static GLShader? Shader {
        get => shader;
        set {
            // Setting the same shader again leaves shaderDirty untouched, so the next draw doesn't
            // force a full reapply.
            if (shader == value) {
                return;
            }

            shaderDirty = true;
            shader = value;
        }
    }

    private static IBO? indexBuffer;
    private static bool indexBufferDirty;
    private static bool shaderDirty;

    public static IBO? IndexBuffer {
        get => indexBuffer;
        set {
            // A same-instance assignment returns early. Changing the buffer only marks it dirty;
            // the actual binding happens in ApplyIndexBuffer during the next draw.
            if (IndexBuffer == value) {
                return;
            }

            indexBuffer = value;
            indexBufferDirty = true;
        }
    }

    public static VBO GetVertexBuffer(int index) => VertexBuffers[index];

    /// <summary>
    /// Buffer i goes to slot i. Slots beyond buffers.Length keep their buffer, but VertexBuffers
    /// drops them from its used-slot set once a new round of assignments starts after a draw.
    /// </summary>
    public static void SetVertexBuffers(params VBO[] buffers) {
        for (int i = 0; i < buffers.Length; i++) {
            SetVertexBuffer(buffers[i], i);
        }
    }

    public static void SetVertexBuffer(VBO buffer, int index = 0) => VertexBuffers[index] = buffer;

    public static void DrawElements(GLPrimitiveType primitiveType, int vertexCount, int startIndex = 0) {
        DrawCommon(primitiveType, vertexCount, out int arrayCount);

        // The same draw is issued once per shader application, each after its own state has been
        // applied, with a base vertex of zero.
        foreach (GLShaderApplication application in shader!.Applications)
        {
            ApplyShaderApplication(application, 0);

            LyGLApi.DrawElements(primitiveType, arrayCount, startIndex);
        }
    }

    internal static void DrawElementsIndexed(GLPrimitiveType primitiveType, int primitiveCount, IBO indices, int baseVertex = 0, int startIndex = 0) {
        // Assigns through the property so that a different buffer is marked dirty before the
        // shared indexed path runs.
        IndexBuffer = indices;
        DrawElementsIndexed(primitiveType, primitiveCount, baseVertex, startIndex);
    }

    public static void DrawElementsIndexed(GLPrimitiveType primitiveType, int primitiveCount, int baseVertex = 0, int startIndex = 0) {
        // The index buffer is unbound and marked dirty on every indexed draw, so ApplyIndexBuffer
        // inside DrawCommon always binds it again instead of relying on the cached state.
        LyGLApi.UnbindBuffer(BufferType.IndexedElementArrayBuffer);
        indexBufferDirty = true;

        // This check comes after the unbind, so a missing buffer throws with GL left with no bound
        // index buffer.
        if (indexBuffer == null) {
            throw new NullReferenceException("IndexBuffer cannot be null during indexed drawing");
        }

        DrawCommon(primitiveType, primitiveCount, out int elementCountArray);

        bool shortIndices = indexBuffer.IndexElementSize == IndexElementSize.SixteenBits;
        DrawElementsType type = shortIndices ? DrawElementsType.UnsignedShort : DrawElementsType.UnsignedInt;
        int indexSize = shortIndices ? 2 : 4;
        // The offset is in bytes. For example, startIndex 6 gives 6 * 2 = 12 with 16-bit indices
        // and 6 * 4 = 24 with 32-bit indices.
        nint offsetPointer = new IntPtr(startIndex * indexSize);

        foreach (GLShaderApplication application in shader!.Applications) {
            // baseVertex is folded into the attribute pointer offsets in ApplyVertexBuffers rather
            // than passed to the draw call.
            ApplyShaderApplication(application, baseVertex);

            LyGLApi.DrawElementsIndexed(primitiveType, elementCountArray, type, offsetPointer);
        }
    }

    private static void ApplyIndexBuffer() {
        // A null buffer unbinds the element array target; otherwise the buffer binds itself. The
        // flag then stays clear until the buffer changes again.
        if (!indexBufferDirty) {
            return;
        }

        if (indexBuffer == null) {
            LyGLApi.UnbindBuffer(BufferType.IndexedElementArrayBuffer);
        }
        else {
            indexBuffer.Bind();
        }

        indexBufferDirty = false;
    }

    private static void ApplyShaderApplication(GLShaderApplication application, int baseVertex) {
        // Apply reports whether this application needs a full reapply. shaderDirty is cleared at
        // the end of this method, so only the first application after a shader change receives it
        // as true.
        bool force = application.Apply(ref shaderProgram, ConstantBuffers, shaderDirty);

        // Without force, the texture pass runs only when the shader has marked some textures
        // dirty.
        if (force || shader.DirtyTextures.Count > 0) {
            ApplyTextures(shader, application.Samplers, force);
        }

        // A different base vertex changes every attribute offset, so the buffers must be
        // re-pointed even when nothing else changed.
        if (VertexBuffers.IsDirty || force || baseVertex != lastBaseVertex) {
            ApplyVertexBuffers(baseVertex);
        }

        lastBaseVertex = baseVertex;
        shaderDirty = false;
    }

    private static void ApplyTextures(GLShader shader, DictionaryView<int, GLShaderUnit.SamplerInfo> samplers, bool force) {
        const TextureUnit offset = TextureUnit.Texture0;
        // A forced application walks every texture the shader uses; otherwise it walks only the
        // dirty indices.
        IEnumerable<int> textureIndices = force ? shader.UsedTextures.Keys : shader.DirtyTextures;

        foreach (int textureIndex in textureIndices) {
            Texture uniformTexture = shader.UsedTextures[textureIndex];

            // The shader's texture index is mapped to a GL texture unit through the sampler table,
            // so Textures is indexed by unit, not by shader index.
            int textureSlot = samplers[textureIndex].TextureSlot;
            Texture currentTexture = Textures[textureSlot];

            if (currentTexture != uniformTexture) {
                LyGLApi.Delegates.ActiveTexture(offset + textureSlot);

                // A null uniform texture unbinds the unit by binding id 0 on the target of the
                // texture currently there. When both are null they compare equal and this call is
                // never reached.
                LyGLApi.BindTexture(
                    uniformTexture?.GetTextureTarget() ?? currentTexture.GetTextureTarget(),
                    uniformTexture?.GetTextureId() ?? 0
                );
            }

            // Assigning even when the texture is unchanged records the slot as used this round, so
            // UnbindUnused keeps it bound.
            Textures[textureSlot] = uniformTexture;
        }

        Textures.UnbindUnused();
    }

    private static void ApplyVertexBuffers(int baseVertex) {
        bool anyBufferChanged = false;

        foreach (int i in VertexBuffers.SetVertexBuffers) {
            VBO buffer = VertexBuffers[i];

            VertexDeclaration declaration = buffer.VertexDeclaration;

            GLShaderUnit.VertexAttributeElements attributeElements = GetAttributeElements(declaration);
            int stride = declaration.VertexStride;
            // This is the byte offset of the first vertex. For a stride of 20, a base vertex of 4
            // and a buffer offset of 2 it is 20 * 6 = 120.
            nint vertexOffset = stride * (baseVertex + buffer.Offset);

            VertexBuffers.BindingData binding = VertexBuffers.Bindings[i];

            // Rebinds only when the whole set is dirty or the cached binding for this slot differs
            // in buffer, offset, instance frequency or attribute layout.
            if (VertexBuffers.IsDirty || binding.ID != buffer.ID || binding.VertexOffset != vertexOffset ||
                binding.InstanceFrequency != buffer.InstanceFrequency || binding.AttributeElements != attributeElements
               ) {
                anyBufferChanged = true;

                if (!SupportsInstancing && buffer.InstanceFrequency > 0) {
                    throw new PlatformNotSupportedException(
                        "Instanced geometry drawing requires at least OpenGL 3.2 or GLES 3.2. Try upgrading your graphics drivers."
                    );
                }

                // The cache is updated before the GL calls, and the next draw compares against
                // this stored state.
                VertexBuffers.Bindings[i].Set(buffer, attributeElements, vertexOffset);
                buffer.Bind();

                foreach (GLShaderUnit.VertexAttributeElements.Element element in attributeElements.Elements) {
                    // Each attribute points at vertexOffset plus its offset within the vertex. In
                    // the example above, an element at byte 12 gets 120 + 12 = 132.
                    nint offsetPointer = new IntPtr(vertexOffset.ToInt64() + element.Offset);

                    LyGLApi.Delegates.VertexAttribPointer(
                        element.AttributeLocation, element.NumberOfElements,
                        element.VertexAttribPointerType, element.Normalized,
                        stride, offsetPointer
                    );

                    if (SupportsInstancing) {
                        // A divisor of zero advances the attribute once per vertex. A positive
                        // instance frequency advances it once per that many instances.
                        LyGLApi.Delegates.VertexAttribDivisor(element.AttributeLocation, buffer.InstanceFrequency);
                    }
                }
            }
        }

        // Enabled attribute arrays are recomputed from all buffers used this round, not just the
        // changed ones. Locations dropped by a new layout get disabled, and locations still in use
        // stay enabled.
        if (anyBufferChanged) {
            Array.Clear(UsedVertexBufferAttributes, 0, UsedVertexBufferAttributes.Length);

            foreach (GLShaderUnit.VertexAttributeElements.Element element in VertexBuffers.SetVertexBuffers.Select(i => VertexBuffers.Bindings[i])
                        .SelectMany(d => d.AttributeElements.Elements)) {
                UsedVertexBufferAttributes[element.AttributeLocation] = true;
            }

            for (int i = 0; i < UsedVertexBufferAttributes.Length; i++) {
                if (UsedVertexBufferAttributes[i]) {
                    LyGLApi.Delegates.EnableVertexAttribArray(i);
                }
                else {
                    LyGLApi.Delegates.DisableVertexAttribArray(i);
                }
            }
        }

        // Ends the round: the used-slot set is cleared on the next assignment and the dirty state
        // is reset.
        VertexBuffers.UnbindUnused();
    }

    private static void DrawCommon(GLPrimitiveType primitiveType, int vertexCount, out int elementCountArray) {
        // Drawing must happen on the main thread, and this check runs before any state is touched.
        LyBackend.Threading.AssertIsMainThread();

        if (Shader == null) {
            throw new NullReferenceException("Shader cannot be null!");
        }

        // Converts the given count into the element count the GL draw call expects for this
        // primitive type.
        elementCountArray = LyGLGraphics.GetElementCountArray(primitiveType, vertexCount);

        Shader.OnSoltetoApply();
        Props!.Apply();

        // The index buffer is bound here, before any shader application is applied.
        ApplyIndexBuffer();
    }

    private static GLShaderUnit.VertexAttributeElements GetAttributeElements(VertexDeclaration declaration) {
        // A program seen for the first time gets an empty inner cache.
        if (!ShaderVertexAttributeCache.TryGetValue(shaderProgram, out Dictionary<VertexDeclaration, GLShaderUnit.VertexAttributeElements> cache)) {
            cache = new Dictionary<VertexDeclaration, GLShaderUnit.VertexAttributeElements>();
            ShaderVertexAttributeCache[shaderProgram] = cache;
        }

        if (cache.TryGetValue(declaration, out GLShaderUnit.VertexAttributeElements attributeElements)) {
            return attributeElements;
        }

        // On a miss, the current program's vertex shader builds the layout, limited to
        // MaxVertexBuffers, and the result is stored for reuse.
        attributeElements = shaderProgram.VertexShader.CreateAttributeElements(declaration, Compatibilities.MaxVertexBuffers);
        cache[declaration] = attributeElements;

        return attributeElements;
    }
}
