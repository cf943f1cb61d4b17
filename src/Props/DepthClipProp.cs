/*
 * Holds whether depth clipping is on and applies it through GL's depth-clamp capability with the
 * sense inverted. An enabled prop disables the clamp, and a disabled prop enables it. GL is called
 * only when the value changed or a force is requested. Default and Disabled each build a new
 * instance.
 */
using System.Diagnostics;
using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;

namespace Solteto.Backend.Props;

[DebuggerDisplay("{DebuggerDisplay}")]
public class DepthClipProp : GLProp
{
    private bool isDirty;
    private bool enabled;
    
    public DepthClipProp(bool enabled) : base(DepthClipPropID)
    {
        isDirty = true;
        this.enabled = enabled;
    }
    
    public static DepthClipProp Default => new(true);
    
    public static DepthClipProp Disabled => new(false);
    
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

    public DepthClipProp Clone() => new(enabled);

    public void CopyFrom(DepthClipProp prop)
    {
        Enabled = prop.Enabled;
    }

    internal override void Apply(bool force = false)
    {
        if (!isDirty && !force) return;
        // DepthClip is GL's depth clamp, which turns clipping off.
        if (Enabled)
            LyGLApi.Disable(EnableCap.DepthClip);
        else
            LyGLApi.Enable(EnableCap.DepthClip);
        
        isDirty = false;
    }

    public override bool Equals(GLProp other)
    {
        if (other is not DepthClipProp prop) return false;
        return enabled == prop.Enabled;
    }

    /// <summary>
    /// Lets a bool stand in for this prop: true keeps clipping, false turns the clamp on.
    /// </summary>
    public static implicit operator DepthClipProp(bool enabled) => new(enabled);
    private string DebuggerDisplay => $"Enabled={Enabled}";
}
