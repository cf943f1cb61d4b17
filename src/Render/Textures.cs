/*
 * Mirrors which texture is bound to each GL texture unit, so that redundant binds can be skipped.
 * It also unbinds units that held a texture in an earlier round but weren't assigned in the
 * current one. Frame assigns units while applying textures and then calls UnbindUnused once per
 * pass, which ends the round and clears the per-round tracking.
 */
using System;
using System.Collections.Generic;
using Solteto.Backend.Platform;
using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using Solteto.Backend.Util;
using Microsoft.Xna.Framework.Graphics;

namespace Solteto.Backend.Render;

internal class Textures
{
    /// <summary>
    /// Indexed by texture unit. textureTargets keeps the target of the last non-null texture set on
    /// each unit, so UnbindUnused knows which target to unbind.
    /// </summary>
    private readonly Texture[] textureSlots = new Texture[Compatibilities.MaxTextureSlots];
    private readonly TextureTarget[] textureTargets = new TextureTarget[Compatibilities.MaxTextureSlots];
    internal readonly HashSet<int> SetTextureSlots = new HashSet<int>();
    private int maxTextureIndex;
    private int lastMaxTextureIndex;
    internal bool IsDirty { get; private set; } = true;

    internal void SetTexture(int index, Texture? texture)
    {
        Texture oldTexture = textureSlots[index];
        SetTextureSlots.Add(index);
        maxTextureIndex = Math.Max(index, maxTextureIndex);

        if (oldTexture == texture)
        {
            textureSlots[index] = texture;

            return;
        }

        IsDirty = true;
        textureSlots[index] = texture;

        if (texture != null)
        {
            textureTargets[index] = texture.GetTextureTarget();
        }
    }

    internal void UnbindUnused()
    {
        // Walks up to the highest unit used in the previous round. For example, if one round sets
        // units 0 and 1 and the next sets only unit 0, unit 1 is bound to id 0 here and its slot
        // is cleared.
        for (int i = lastMaxTextureIndex; i >= 0; i--)
        {
            if (SetTextureSlots.Contains(i) || textureSlots[i] == null)
            {
                continue;
            }

            const TextureUnit offset = TextureUnit.Texture0;
            LyGLApi.Delegates.ActiveTexture(offset + i);
            LyGLApi.BindTexture(textureTargets[i], 0);

            textureSlots[i] = null;
        }

        SetTextureSlots.Clear();
        lastMaxTextureIndex = maxTextureIndex;
        maxTextureIndex = 0;
        IsDirty = false;
    }

    public Texture? this[int index]
    {
        get => textureSlots[index];
        set => SetTexture(index, value);
    }
}
