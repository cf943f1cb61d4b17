/*
 * Holds one instance of each render-state prop, fills those props from other props or from a
 * MonoGame RasterizerState, and sends them to the device in Apply. Every Set overload copies
 * values into the existing prop rather than replacing it. This keeps each prop's own change
 * tracking attached to this object, so Apply can skip state that has not changed. Each call
 * returns this so calls can be chained, and Clone gives a copy that does not share any prop
 * instance.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Solteto.Backend.Props;

public class GLProps
{
    public BlendStateProp BlendState { get; init; } = BlendStateProp.Default;
    public CullingProp    Culling    { get; init; } = CullingProp.Default;
    public DepthBiasProp  DepthBias  { get; init; } = DepthBiasProp.Default;

    public DepthBufferFunctionProp DepthBufferFunction { get; init; } = DepthBufferFunctionProp.Default;
    
    public DepthBufferWriteProp DepthBufferWrite { get; init; } = DepthBufferWriteProp.Default;

    public DepthClipProp DepthClip { get; init; } = DepthClipProp.Default;

    public DepthTestProp DepthTest { get; init; } = DepthTestProp.Default;

    public FillProp Fill { get; init; } = FillProp.Default;

    public ScissorProp Scissor { get; init; } = ScissorProp.Default;

    /// <summary>
    /// Clones each prop instead of sharing it, so setters on the copy work on the copy's own
    /// instances.
    /// </summary>
    public GLProps Clone()
    {
        return new GLProps
        {
            BlendState          = BlendState.Clone(),
            Culling             = Culling.Clone(),
            DepthBias           = DepthBias.Clone(),
            DepthBufferFunction = DepthBufferFunction.Clone(),
            DepthBufferWrite    = DepthBufferWrite.Clone(),
            DepthClip           = DepthClip.Clone(),
            DepthTest           = DepthTest.Clone(),
            Fill                = Fill.Clone(),
            Scissor             = Scissor.Clone()
        };
    }

    /// <summary>
    /// The default value is held as dynamic so the Set overload is chosen at run time from its
    /// actual type. A type with no matching overload fails at run time, not at compile time.
    /// </summary>
    public GLProps Reset<T> ()  where T: GLProp
    {
        dynamic defaultProp = GLProp.DefaultOf<T>();
        Set(defaultProp);
        return this;
    }

    /// <summary>
    /// Copies value by value into the current props, so this object keeps its own instances and
    /// their dirty state.
    /// </summary>
    public GLProps SetAll(GLProps props)
    {
        Set(props.BlendState);
        Set(props.Culling);
        Set(props.DepthBias);
        Set(props.DepthBufferFunction);
        Set(props.DepthBufferWrite);
        Set(props.DepthClip);
        Set(props.DepthTest);
        Set(props.Fill);
        Set(props.Scissor);

        return this;
    }

    public GLProps SetAll(params GLProp[] props)
    {
        // dynamic picks the Set overload for each element. Elements are copied in array order, so
        // a later prop of the same type overwrites an earlier one.
        foreach (dynamic prop in props) Set(prop);
        return this;
    }

    public GLProps SetAll(IEnumerable<GLProp> props)
    {
        foreach (dynamic prop in props) Set(prop);
        return this;
    }
    
    public GLProps Set(BlendStateProp blendState)
    {
        BlendState.CopyFrom(blendState);
        return this;
    }

    public GLProps Set(CullingProp culling)
    {
        Culling.CopyFrom(culling);
        return this;
    }

    public GLProps Set(DepthBiasProp depthBias)
    {
        DepthBias.CopyFrom(depthBias);
        return this;
    }

    public GLProps Set(DepthBufferFunctionProp depthBufferFunction)
    {
        DepthBufferFunction.CopyFrom(depthBufferFunction);
        return this;
    }

    public GLProps Set(DepthBufferWriteProp depthBufferWrite)
    {
        DepthBufferWrite.CopyFrom(depthBufferWrite);
        return this;
    }

    public GLProps Set(DepthClipProp depthClip)
    {
        DepthClip.CopyFrom(depthClip);
        return this;
    }

    public GLProps Set(DepthTestProp depthTest)
    {
        DepthTest.CopyFrom(depthTest);
        return this;
    }

    public GLProps Set(FillProp fill)
    {
        Fill.CopyFrom(fill);
        return this;
    }

    public GLProps Set(ScissorProp scissor)
    {
        Scissor.CopyFrom(scissor);
        return this;
    }

    /// <summary>
    /// Fill and culling go through conversions from the MonoGame enums. Depth clip, scissor enable
    /// and both bias values are written directly onto the current props. The scissor rectangle and
    /// all other props stay as they are.
    /// </summary>
    public GLProps Set(RasterizerState rasterizerState)
    {
        Set((FillProp)rasterizerState.FillMode);
        Set((CullingProp)rasterizerState.CullMode);
        DepthClip.Enabled = rasterizerState.DepthClipEnable;
        Scissor.Enabled = rasterizerState.ScissorTestEnable;

        DepthBias.DepthBias = rasterizerState.DepthBias;
        DepthBias.SlopeScaleDepthBias = rasterizerState.SlopeScaleDepthBias;
        return this;
    }
    
    /// <summary>
    /// Applies the props in a fixed order. With force set, each prop is asked to resend its state
    /// even when it has not changed.
    /// </summary>
    internal void Apply(bool force = false)
    {
        BlendState.Apply(force);
        Culling.Apply(force);
        DepthBias.Apply(force);
        DepthBufferFunction.Apply(force);
        DepthBufferWrite.Apply(force);
        DepthClip.Apply(force);
        DepthTest.Apply(force);
        Fill.Apply(force);
        Scissor.Apply(force);
    }
}
