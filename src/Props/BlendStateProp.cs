/*
 * Holds a MonoGame blend state and turns it into OpenGL blend calls. It only issues them when the
 * state changed since the last Apply or when a force is requested. Setters and CopyFrom mark the
 * prop dirty. Apply reads the six blend fields and disables GL blending when the factors match the
 * opaque combination. Otherwise it enables blending and resends the equation pair and the factor
 * quartet, each only where it differs from the last state it applied.
 */
using System.Diagnostics;
using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using MGBlendState = Microsoft.Xna.Framework.Graphics.BlendState;

namespace Solteto.Backend.Props;

[DebuggerDisplay("{DebuggerDisplay}")]
public class BlendStateProp : GLProp
{
    private bool isDirty;
    private MGBlendState blendState;
    /// <summary>
    /// The last state Apply sent with blending on. It is null until then, so each comparison
    /// against it differs and the first blending Apply sends both GL calls.
    /// </summary>
    private MGBlendState lastBlendState;

    public BlendStateProp(MGBlendState blendState) : base(BlendStatePropID)
    {
        isDirty    = true;
        this.blendState = blendState;
    }

    public static BlendStateProp Default => new(MGBlendState.NonPremultiplied);

    public MGBlendState BlendState
    {
        get => blendState;
        set
        {
            if (blendState == value) return;
            isDirty = true;
            blendState = value;
        }
    }

    public BlendStateProp Clone()
    {
        return new BlendStateProp(BlendState);
    }

    public void CopyFrom(BlendStateProp prop)
    {
        BlendState = prop.BlendState;
    }

    public override bool Equals(GLProp other)
    {
        if (other is not BlendStateProp prop) return false;
        return BlendState == prop.BlendState;
    }

    internal override void Apply(bool force = false)
    {
        if (!isDirty && !force) return;
        var bsColorSrcBlend = blendState.ColorSourceBlend;
        var bsColorDestBlend = blendState.ColorDestinationBlend;
        var bsAlphaSrcBlend = blendState.AlphaSourceBlend;
        var bsAlphaDestBlend = blendState.AlphaDestinationBlend;
        var bsColorBlendFunc = blendState.ColorBlendFunction;
        var bsAlphaBlendFunc = blendState.AlphaBlendFunction;

        // Factors equal to BlendState.Opaque make blending a no-op, so GL blending is switched off
        // and the blend functions are not compared. lastBlendState is left as it was: disabling
        // blending does not change GL's stored equation and factors, so later comparisons still
        // match what GL holds.
        if (bsColorSrcBlend == MGBlendState.Opaque.ColorSourceBlend
            && bsColorDestBlend == MGBlendState.Opaque.ColorDestinationBlend
            && bsAlphaSrcBlend == MGBlendState.Opaque.AlphaSourceBlend
            && bsAlphaDestBlend == MGBlendState.Opaque.AlphaDestinationBlend)
        {
            LyGLApi.Disable(EnableCap.Blend);
            isDirty = false;
            return;
        }

        LyGLApi.Enable(EnableCap.Blend);
        // With no earlier state, the null-conditional comparison is already unequal, so the second
        // operand, which would dereference null, is never evaluated.
        if (force || bsColorBlendFunc != lastBlendState?.ColorBlendFunction
            || bsAlphaBlendFunc != lastBlendState.AlphaBlendFunction)
            LyGLApi.Delegates.BlendEquationSeparate(LyGLGraphics.GetBlendEquationMode(bsColorBlendFunc),
                LyGLGraphics.GetBlendEquationMode(bsAlphaBlendFunc));
        if (force || bsColorSrcBlend != lastBlendState?.ColorSourceBlend
            || bsColorDestBlend != lastBlendState.ColorDestinationBlend
            || bsAlphaSrcBlend != lastBlendState.AlphaSourceBlend
            || bsAlphaDestBlend != lastBlendState.AlphaDestinationBlend)
            LyGLApi.Delegates.BlendFuncSeparate(LyGLGraphics.GetBlendFactor(bsColorSrcBlend),
                LyGLGraphics.GetBlendFactor(bsColorDestBlend), LyGLGraphics.GetBlendFactor(bsAlphaSrcBlend),
                LyGLGraphics.GetBlendFactor(bsAlphaDestBlend));
        lastBlendState = blendState;
        isDirty = false;
    }

    /// <summary>
    /// Lets a BlendState be passed wherever a BlendStateProp is expected, building a new dirty prop
    /// on each conversion.
    /// </summary>
    public static implicit operator BlendStateProp(MGBlendState blendState) => new(blendState);

    private string DebuggerDisplay => $"BlendState={BlendState}";
}
