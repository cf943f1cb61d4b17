/*
 * Maps face culling onto OpenGL and tracks two kinds of change with separate dirty bits, so Apply
 * resends only the culled face or only the winding that changed. A MonoGame CullMode converts into
 * a face and a winding. Apply then enables or disables culling, sets the front-face direction, and
 * resends both when forced.
 */
using System.Diagnostics;
using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using MGCullMode = Microsoft.Xna.Framework.Graphics.CullMode;

namespace Solteto.Backend.Props;

[DebuggerDisplay("{DebuggerDisplay}")]
public class CullingProp : GLProp
{
    /// <summary>
    /// Bit flags kept in isDirty. Each setter ORs in its own bit, and Apply clears both at once.
    /// </summary>
    private const int FaceDirty = 0x1;
    private const int DirectionDirty = 0x2;
    
    private byte isDirty;
    private FaceMode faceMode;
    private bool clockwise;

    public CullingProp(FaceMode faceMode, bool clockwise = false) : base(CullModePropID)
    {
        isDirty = FaceDirty | DirectionDirty;
        this.faceMode    = faceMode;
        this.clockwise  = clockwise;
    }

    /// <summary>
    /// None disables culling, and either other mode culls back faces, with the winding picked so
    /// the named direction becomes the back. CullCounterClockwiseFace gives clockwise true, so
    /// clockwise triangles are front faces and counter-clockwise ones are culled. CullClockwiseFace
    /// gives false, so clockwise ones are culled.
    /// </summary>
    public CullingProp(MGCullMode cullMode)
        : this(cullMode == MGCullMode.None ? FaceMode.None : FaceMode.Back, cullMode == MGCullMode.CullCounterClockwiseFace) { }

    public static CullingProp Default => new(FaceMode.Back);

    public FaceMode FaceMode
    {
        get => faceMode;
        set
        {
            if (faceMode == value) return;
            isDirty |= FaceDirty;
            faceMode = value;
        }
    }

    public bool Clockwise
    {
        get => clockwise;
        set
        {
            if (clockwise == value) return;
            isDirty |= DirectionDirty;
            clockwise = value;
        }
    }

    public CullingProp Clone()
    {
        return new CullingProp(FaceMode, Clockwise);
    }

    public void CopyFrom(CullingProp prop)
    {
        FaceMode = prop.FaceMode;
        Clockwise = prop.Clockwise;
    }

    internal override void Apply(bool force = false)
    {
        if (isDirty == 0 && !force) return;
        if (force || (isDirty & FaceDirty) > 0)
        {
            if (faceMode == FaceMode.None)
            {
                LyGLApi.Disable(EnableCap.CullFace);
            }
            else
            {
                LyGLApi.Enable(EnableCap.CullFace);
                LyGLApi.Delegates.CullFace(faceMode.ToGLFaceMode());
            }
        }

        // The winding is sent even while culling is off, because GL keeps front-face direction as
        // separate state from the cull enable.
        if (force || (isDirty & DirectionDirty) > 0)
        {
            LyGLApi.Delegates.FrontFace(clockwise ? FrontFaceDirection.Cw : FrontFaceDirection.Ccw);
        }

        isDirty = 0;
    }

    public override bool Equals(GLProp other)
    {
        if (other is not CullingProp prop) return false;
        return prop.FaceMode == FaceMode && prop.clockwise == clockwise;
    }

    public static implicit operator CullingProp(MGCullMode cullMode) => new(cullMode);

    private string DebuggerDisplay => $"FaceMode={FaceMode}, Clockwise={Clockwise}";
}
