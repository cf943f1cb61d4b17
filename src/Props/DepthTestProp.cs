/*
 * Switches GL's depth test capability on or off from one bool, issuing the call only when the
 * value changed or a force is requested. Setting Enabled to its current value leaves the prop
 * clean. Clone and the bool conversion produce new instances that stay dirty until first applied.
 */
using System.Diagnostics;
using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;

namespace Solteto.Backend.Props;

[DebuggerDisplay("{DebuggerDisplay}")]
public class DepthTestProp : GLProp
{
    private bool isDirty;
    private bool enabled;
    
    public DepthTestProp(bool enabled) : base(DepthTestPropID)
    {
        isDirty = true;
        this.enabled = enabled;
    }
    
    public static DepthTestProp Default => new(true);
    
    public static DepthTestProp Disabled => new(false);
    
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
    
    public DepthTestProp Clone() => new(enabled);
    
    public void CopyFrom(DepthTestProp prop)
    {
        Enabled = prop.Enabled;
    }

    internal override void Apply(bool force = false)
    {
        if (!isDirty && !force) return;
        // This decides only whether fragments are depth-tested at all. The comparison function and
        // the write mask are separate props applied on their own.
        if (Enabled)
            LyGLApi.Enable(EnableCap.DepthTest);
        else 
            LyGLApi.Disable(EnableCap.DepthTest);
        isDirty = false;
    }

    public override bool Equals(GLProp other)
    {
        if (other is not DepthTestProp prop) return false;
        return enabled == prop.Enabled;
    }

    public static implicit operator DepthTestProp(bool enabled) => new(enabled);
    private string DebuggerDisplay => $"Enabled = {Enabled}";
}
