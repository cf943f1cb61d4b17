/*
 * Drives OpenGL polygon offset from a constant depth bias and a slope-scaled bias, enabling it
 * only when at least one is non-zero. The constant bias is scaled by a multiplier chosen from the
 * graphics device's depth buffer format and passed as GL's units value. The slope value goes in
 * unchanged as the factor.
 */
using System;
using System.Diagnostics;
using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using MGDepthFormat = Microsoft.Xna.Framework.Graphics.DepthFormat;

namespace Solteto.Backend.Props;

[DebuggerDisplay("{DebuggerDisplay}")]
public class DepthBiasProp : GLProp
{
    private bool isDirty;
    private float depthBias;
    private float slopeScaleDepthBias;

    public DepthBiasProp(float depthBias = 0f, float slopeScaleDepthBias = 0f) : base(DepthBiasPropID)
    {
        isDirty   = true;
        this.depthBias = depthBias;
        this.slopeScaleDepthBias = slopeScaleDepthBias;
    }
    
    public static DepthBiasProp Default => new(0f, 0f);
    
    public float DepthBias
    {
        get => depthBias;
        set
        {
            if (depthBias == value) return;
            isDirty = true;
            depthBias = value;
        }
    }

    public float SlopeScaleDepthBias
    {
        get => slopeScaleDepthBias;
        set
        {
            if (slopeScaleDepthBias == value) return;
            isDirty = true;
            slopeScaleDepthBias = value;
        }
    }

    public DepthBiasProp Clone()
    {
        return new DepthBiasProp(depthBias, slopeScaleDepthBias);
    }

    public void CopyFrom(DepthBiasProp prop)
    {
        DepthBias = prop.DepthBias;
        SlopeScaleDepthBias = prop.SlopeScaleDepthBias;
    }

    internal override void Apply(bool force = false)
    {
        if (!isDirty && force == false) return;
        // Both values exactly zero disables offset, and this path needs no graphics device.
        if (depthBias == 0 && slopeScaleDepthBias == 0)
        {
            LyGLApi.Disable(EnableCap.PolygonOffsetFill);
        }
        else
        {
            // Without a graphics device the depth format cannot be read. Returning here skips
            // clearing isDirty, so the next Apply tries again.
            if (LyBackend.GraphicsDevice == null) return;
            LyGLApi.Enable(EnableCap.PolygonOffsetFill);
            // Example: DepthBias 0.0001 on a Depth24 buffer gives 0.0001 × 8388608 ≈ 838.9 units.
            // A None format gives 0 units, leaving only the slope term.
            LyGLApi.Delegates.PolygonOffset(SlopeScaleDepthBias, DepthBias * GetDepthFormatMultiplier());
        }

        isDirty = false;
    }

    public override bool Equals(GLProp other)
    {
        if (other is not DepthBiasProp prop) return false;
        return DepthBias == prop.DepthBias && slopeScaleDepthBias == prop.SlopeScaleDepthBias;
    }
    
    /// <summary>
    /// A depth format outside the listed cases throws ArgumentOutOfRangeException, which propagates
    /// out of Apply before isDirty is cleared.
    /// </summary>
    private static long GetDepthFormatMultiplier()
    {
        return LyBackend.GraphicsDevice.PresentationParameters.DepthStencilFormat switch
        {
            MGDepthFormat.None => 0L,
            MGDepthFormat.Depth16 => 32768L,
            MGDepthFormat.Depth24 or MGDepthFormat.Depth24Stencil8 => 8388608L,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    private string DebuggerDisplay => $"DepthBias={depthBias}, SlopeScaleDepthBias={SlopeScaleDepthBias}";
}
