/*
 * Tracks whether the scissor test is on and what its rectangle is, with one bit per setting. A
 * setter raises its bit when it sees a new value, and Apply clears the bits after sending the
 * state to OpenGL. Rectangles are kept with a top-left origin in back-buffer coordinates and are
 * flipped to OpenGL's bottom-left origin only when sent.
 */
using Solteto.Backend.Platform.OpenGL;
using Microsoft.Xna.Framework;

namespace Solteto.Backend.Props;

[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
public class ScissorProp: GLProp
{
    /// <summary>
    /// These are bits in isDirty. The constructor sets both, so a new prop, including every clone,
    /// is sent in full the first time it is applied.
    /// </summary>
    private const byte EnabledDirty   = 1 << 0;
    private const byte RectangleDirty = 1 << 1;

    private byte isDirty;

    // member fields

    private bool enabled = false;

    private Rectangle? scissorRect;
    
    // constructors

    public ScissorProp(bool enabled, Rectangle? scissorRectangle = null): base(ScissorPropID)
    {
        isDirty = EnabledDirty | RectangleDirty;

        this.enabled = enabled;
        // When no rectangle is given, the device's current scissor rectangle is used, or null when
        // there is no device yet.
        scissorRect = scissorRectangle ?? LyBackend.GraphicsDevice?.ScissorRectangle;
    }
    
    public ScissorProp(Rectangle scissorRectangle): this(true, scissorRectangle) { }
    
    public static ScissorProp Default => Disabled;
    public static ScissorProp Disabled => new (false);
    
    // accessors

    public bool Enabled
    {
        get => enabled;
        set
        {
            if (value == enabled) return;
            isDirty |= EnabledDirty;
            enabled =  value;
        }
    }

    public Rectangle? ScissorRectangle
    {
        get => scissorRect;
        set
        {
            // Setters mark a setting dirty only on an actual change, so copying an equal value
            // adds no work at Apply.
            if (value == scissorRect) return;
            isDirty |=  RectangleDirty;
            scissorRect =  value;
        }
    }

    public ScissorProp Clone()
    {
        return new ScissorProp(enabled, scissorRect);
    }
    
    public void CopyFrom(ScissorProp prop)
    {
        Enabled = prop.Enabled;
        ScissorRectangle = prop.ScissorRectangle;
    }
    
    // internal method
    internal override void Apply(bool force = false)
    {
        force = true;
        if (isDirty == 0 && !force) return;

        if ((force || (isDirty & RectangleDirty) > 0) && scissorRect.HasValue)
        {
            var rectangle = scissorRect.Value;
            var backBufferHeight = LyBackend.GraphicsDevice.PresentationParameters.BackBufferHeight;
            // Flips Y to a bottom-left origin. For example, with a back buffer 720 high, a
            // rectangle at Y=100 with Height=200 becomes 720 - (100 + 200) = 420.
            rectangle.Y = backBufferHeight - (rectangle.Y + rectangle.Height);
            LyGLApi.Delegates.Scissor(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        if (force || (isDirty & EnabledDirty) > 0)
        {
            if (Enabled)
                LyGLApi.Enable(Enumeration.EnableCap.ScissorTest);
            else
                LyGLApi.Disable(Enumeration.EnableCap.ScissorTest);
        }

        isDirty = 0;
    }
    
    public override bool Equals(GLProp other)
    {
        if (other is not ScissorProp o) return false;
        if (enabled != o.enabled)  return false;
        return scissorRect == o.scissorRect;
    }
    
    /// <summary>
    /// Lets a Rectangle be assigned wherever a ScissorProp is expected, giving an enabled scissor
    /// with that rectangle.
    /// </summary>
    public static implicit operator ScissorProp(Rectangle scissorRectangle) => new (scissorRectangle);

    private string DebuggerDisplay => $"Enabled={enabled}, Rectangle={scissorRect}";
}
