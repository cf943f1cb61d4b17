/*
 * Sets OpenGL's polygon rasterization mode, filled or outlined, for a chosen set of faces. Both
 * values share one dirty flag, so a change to either resends a single PolygonMode call carrying
 * both. MonoGame FillMode values convert through a constructor that always targets front and back
 * faces.
 */
using System.Diagnostics;
using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using MGFillMode = Microsoft.Xna.Framework.Graphics.FillMode;

namespace Solteto.Backend.Props;

[DebuggerDisplay("{DebuggerDisplay}")]
public class FillProp : GLProp
{
    private bool isDirty;
    private PolygonFillType fillType;
    private FaceMode faceMode;

    public FillProp(PolygonFillType fillType, FaceMode faceMode = FaceMode.FrontAndBack) : base(FillPropID)
    {
        isDirty = true;
        this.fillType = fillType;
        this.faceMode = faceMode;
    }
    
    public static FillProp Default => new(PolygonFillType.Fill, FaceMode.FrontAndBack);
    
    public PolygonFillType FillType
    {
        get => fillType;
        set
        {
            if (fillType == value) return;
            isDirty = true;
            fillType = value;
        }
    }

    public FaceMode FaceMode
    {
        get => faceMode;
        set
        {
            if (faceMode == value) return;
            isDirty = true;
            faceMode = value;
        }
    }

    /// <summary>
    /// Solid maps to Fill, and every other FillMode value, such as WireFrame, maps to Line.
    /// </summary>
    public FillProp(MGFillMode fillMode) : this(
        fillMode == MGFillMode.Solid ? PolygonFillType.Fill : PolygonFillType.Line, FaceMode.FrontAndBack) { }

    public FillProp Clone() => new(FillType, FaceMode);

    public void CopyFrom(FillProp prop)
    {
        FillType = prop.FillType;
        FaceMode = prop.FaceMode;
    }

    internal override void Apply(bool force = false)
    {
        if (!isDirty && !force) return;
        // The face set and fill type go out in one call, so both are resent even if only one of
        // them changed.
        LyGLApi.Delegates.PolygonMode(faceMode.ToGLFaceMode(), fillType);
        isDirty = false;
    }

    public override bool Equals(GLProp other)
    {
        if (other is not FillProp prop) return false;
        return fillType == prop.FillType && faceMode == prop.FaceMode;
    }
    
    public static implicit operator FillProp(MGFillMode fillMode) => new(fillMode);

    private string DebuggerDisplay => $"FillType={FillType}, FaceMode={FaceMode}";
}
