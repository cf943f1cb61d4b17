/*
 * Controls whether depth values are written, sending the flag to GL's depth mask only when it
 * changed or a force is requested. Default enables writing and Disabled turns it off. Both build a
 * fresh instance on every access, so changing one does not affect later callers.
 */
using System.Diagnostics;
using Solteto.Backend.Platform.OpenGL;

namespace Solteto.Backend.Props;

[DebuggerDisplay("{DebuggerDisplay}")]
public class DepthBufferWriteProp : GLProp
{
    private bool isDirty;
    private bool enabled;
    
    public DepthBufferWriteProp(bool enabled) : base(DepthBufferWritePropID)
    {
        isDirty = true;
        this.enabled = enabled;
    }
    
    public static DepthBufferWriteProp Default => new(true);
    
    public static DepthBufferWriteProp Disabled => new(false);
    
    public bool Enabled
    {
        get => enabled;
        set
        {
            if (enabled == value) return;
            isDirty = true;
            enabled = value;
        }
    }

    public DepthBufferWriteProp Clone() => new(enabled);

    public void CopyFrom(DepthBufferWriteProp prop)
    {
        Enabled = prop.Enabled;
    }

    internal override void Apply(bool force = false)
    {
        if (!isDirty && !force) return;
        // Only the write mask changes here; turning depth testing on or off is done separately by
        // DepthTestProp.
        LyGLApi.Delegates.DepthMask(enabled);
        isDirty = false;
    }

    public override bool Equals(GLProp other)
    {
        if (other is not DepthBufferWriteProp prop) return false;
        return enabled == prop.Enabled;
    }

    /// <summary>
    /// Converts a bool straight into a new, dirty prop.
    /// </summary>
    public static implicit operator DepthBufferWriteProp(bool enabled) => new(enabled);
    private string DebuggerDisplay => $"Enabled={enabled}";
}
