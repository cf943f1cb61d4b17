/*
 * Keeps the depth comparison as a MonoGame CompareFunction and converts it for GL's depth function
 * on Apply, but only when it changed or a force is requested. The default is
 * CompareFunction.Always.
 */
using System.Diagnostics;
using Solteto.Backend.Platform.OpenGL;
using MGCompareFunction = Microsoft.Xna.Framework.Graphics.CompareFunction;

namespace Solteto.Backend.Props;

[DebuggerDisplay("{DebuggerDisplay}")]
public class DepthBufferFunctionProp : GLProp
{
    private bool isDirty;
    private MGCompareFunction function;

    public DepthBufferFunctionProp(MGCompareFunction function) : base(DepthBufferFunctionPropID)
    {
        isDirty = true;
        this.function = function;
    }
    
    public static DepthBufferFunctionProp Default => new(MGCompareFunction.Always);

    public MGCompareFunction Function
    {
        get => function;
        set
        {
            if (function == value) return;
            isDirty = true;
            function = value;
        }
    }

    /// <summary>
    /// Clone yields a new, dirty prop, so applying the copy issues the GL call once even if GL
    /// already holds that function.
    /// </summary>
    public DepthBufferFunctionProp Clone() => new(function);

    public void CopyFrom(DepthBufferFunctionProp prop)
    {
        Function = prop.Function;
    }

    internal override void Apply(bool force = false)
    {
        if (!isDirty && !force) return;
        LyGLApi.Delegates.DepthFunc(LyGLGraphics.GetDepthFunction(function));
        isDirty = false;
    }

    public override bool Equals(GLProp other)
    {
        if (other is not DepthBufferFunctionProp prop) return false;
        return Function == prop.Function;
    }

    /// <summary>
    /// Lets a CompareFunction stand in for this prop, building a new instance each time.
    /// </summary>
    public static implicit
    operator DepthBufferFunctionProp(MGCompareFunction compareFunction) => new(compareFunction);

    private string DebuggerDisplay => $"Function={function}";
}
