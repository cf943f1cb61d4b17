/*
 * Base type for render-state props, each owning one piece of OpenGL state, applying it lazily and
 * comparing by value. It gives every prop kind a fixed ID that also serves as its hash code. It
 * exposes Apply to callers outside the assembly and builds the default instance for a prop type.
 */
using System;

namespace Solteto.Backend.Props;

public abstract class GLProp
{
    /// <summary>
    /// One ID per prop kind, spaced 0x10 apart. Because the ID is the hash code, all instances of
    /// one kind hash alike and are told apart only by Equals.
    /// </summary>
    internal const int BlendStatePropID = 0x0;
    internal const int CullModePropID = 0x10;
    internal const int DepthBiasPropID = 0x20;
    internal const int DepthBufferFunctionPropID = 0x30;
    internal const int DepthBufferWritePropID = 0x40;
    internal const int DepthClipPropID = 0x50;
    internal const int DepthTestPropID = 0x60;
    internal const int FillPropID = 0x70;
    internal const int MultiSampleAntiAliasPropID = 0x80;
    internal const int ScissorPropID = 0x90;

    public abstract bool Equals(GLProp other);
    internal abstract void Apply(bool force = false);

    internal int PropId { get; }
    
    internal GLProp(int propId)
    {
        PropId = propId;
    }

    /// <summary>
    /// Public entry to the internal Apply, so code outside the assembly can push a prop's state to
    /// GL.
    /// </summary>
    public static void Apply(GLProp prop, bool force = false)
    {
        prop.Apply(force);
    }

    /// <summary>
    /// Each call returns a new default, since every Default property constructs a fresh instance.
    /// </summary>
    public static T DefaultOf<T>() where T : GLProp => DefaultOf(typeof(T)) as T;

    /// <summary>
    /// Matches exact types, so a subclass of a listed prop is not matched. Any type not listed here
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public static GLProp DefaultOf(Type propType)
    {
        if (propType == typeof(BlendStateProp))
        {
            return BlendStateProp.Default;
        } 
        if (propType == typeof(CullingProp))
        {
            return CullingProp.Default;
        } 
        if (propType == typeof(DepthBiasProp))
        {
            return DepthBiasProp.Default;
        } 
        if (propType == typeof(DepthBufferFunctionProp))
        {
            return DepthBufferFunctionProp.Default;
        } 
        if (propType == typeof(DepthBufferWriteProp))
        {
            return DepthBufferWriteProp.Default;
        } 
        if (propType == typeof(DepthClipProp))
        {
            return DepthClipProp.Default;
        } 
        if (propType == typeof(DepthTestProp))
        {
            return DepthTestProp.Default;
        } 
        if (propType == typeof(FillProp))
        {
            return FillProp.Default;
        }
        if (propType == typeof(ScissorProp))
        {
            return ScissorProp.Default;
        }
        throw new ArgumentOutOfRangeException(nameof(propType), propType, null);
    }
    
    public override int GetHashCode() => PropId;
}
