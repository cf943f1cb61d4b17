/*
 * Checks GLProps, the set of render-state props the backend sends to GL. The first tests show how
 * Set, SetAll, Clone and Reset copy values into the prop instances the set already holds, how a
 * RasterizerState and other MonoGame values convert into props, and what defaults they have. The
 * last test runs on the GL thread, applies props through LyBackend.ApplyGLProps and reads GL state
 * back with GLQuery, showing that only changed props are sent unless the call is forced.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Solteto.Backend.Platform.OpenGL.Enumeration;
using Solteto.Backend.Props;
using Solteto.Backend.Render;

using Xunit;

namespace Solteto.Backend.Tests;

public class PropsTests
{
    /// <summary>
    /// GL state names, read back through GLQuery to see what ApplyGLProps sent.
    /// </summary>
    private const int GL_BLEND = 0x0BE2, GL_BLEND_EQUATION_RGB = 0x8009, GL_BLEND_SRC_RGB = 0x80C9, GL_BLEND_DST_RGB = 0x80C8;
    private const int GL_CULL_FACE = 0x0B44, GL_CULL_FACE_MODE = 0x0B45, GL_FRONT_FACE = 0x0B46;
    private const int GL_POLYGON_OFFSET_FILL = 0x8037, GL_POLYGON_OFFSET_FACTOR = 0x8038, GL_POLYGON_OFFSET_UNITS = 0x2A00;
    private const int GL_DEPTH_FUNC = 0x0B74, GL_DEPTH_WRITEMASK = 0x0B72, GL_DEPTH_CLAMP = 0x864F, GL_DEPTH_TEST = 0x0B71;
    private const int GL_POLYGON_MODE = 0x0B40, GL_SCISSOR_TEST = 0x0C11, GL_SCISSOR_BOX = 0x0C10;

    [Fact]
    public void SettersCopyIntoTheirOwnProps()
    {
        var props = new GLProps();
        // Kept to show that setters write into this instance rather than replacing it.
        var culling = props.Culling;

        // Set returns the props, so calls chain; a blend state is held by reference, not copied.
        props.Set(new CullingProp(FaceMode.Front, clockwise: true)).Set(new BlendStateProp(BlendState.Additive));
        Assert.Same(culling, props.Culling);
        Assert.Equal(FaceMode.Front, props.Culling.FaceMode);
        Assert.Same(BlendState.Additive, props.BlendState.BlendState);

        // Clone copies each prop into a new instance: equal values, separate objects, so changing
        // the clone leaves the original alone.
        var clone = props.Clone();
        Assert.NotSame(props.Culling, clone.Culling);
        Assert.True(clone.Culling.Equals(props.Culling));
        clone.Culling.FaceMode = FaceMode.None;
        Assert.Equal(FaceMode.Front, props.Culling.FaceMode);

        // SetAll copies every value from the other props into the existing instances.
        props.SetAll(clone);
        Assert.Same(culling, props.Culling);
        Assert.Equal(FaceMode.None, props.Culling.FaceMode);

        // Props apply in order, so the later DepthTestProp wins: true after false.
        props.SetAll(new DepthTestProp(false), new FillProp(PolygonFillType.Line), new DepthTestProp(true));
        Assert.True(props.DepthTest.Enabled);
        Assert.Equal(PolygonFillType.Line, props.Fill.FillType);
        props.SetAll(new List<GLProp> { DepthTestProp.Disabled });
        Assert.False(props.DepthTest.Enabled);

        // Reset restores a prop's default in place and chains like Set.
        props.Reset<FillProp>().Reset<CullingProp>();
        Assert.True(props.Fill.Equals(FillProp.Default));
        Assert.True(props.Culling.Equals(CullingProp.Default));
        Assert.Same(culling, props.Culling);
    }

    [Fact]
    public void RasterizerStateSetsFillCullingDepthClipScissorAndBias()
    {
        var props = new GLProps();
        var scissor = props.Scissor.ScissorRectangle;
        props.Set(new RasterizerState
        {
            FillMode = FillMode.WireFrame, CullMode = CullMode.CullClockwiseFace, DepthClipEnable = false,
            ScissorTestEnable = true, DepthBias = 0.5f, SlopeScaleDepthBias = 2f,
        });

        Assert.Equal(PolygonFillType.Line, props.Fill.FillType);
        // CullClockwiseFace becomes culling of back faces with counter-clockwise front faces.
        Assert.Equal(FaceMode.Back, props.Culling.FaceMode);
        Assert.False(props.Culling.Clockwise);
        Assert.False(props.DepthClip.Enabled);
        Assert.True(props.Scissor.Enabled);
        // The scissor is switched on, but its rectangle is left as it was.
        Assert.Equal(scissor, props.Scissor.ScissorRectangle);
        Assert.Equal(0.5f, props.DepthBias.DepthBias);
        Assert.Equal(2f, props.DepthBias.SlopeScaleDepthBias);
        // Props the rasterizer state does not cover stay at their defaults.
        Assert.True(props.BlendState.Equals(BlendStateProp.Default));
    }

    [Fact]
    public void DefaultsAndConversionsFromMonoGameStates()
    {
        // DefaultOf takes a generic argument or a Type. The depth function defaults to Always, and
        // a type that is not a prop throws ArgumentOutOfRangeException.
        Assert.True(GLProp.DefaultOf<ScissorProp>().Equals(ScissorProp.Default));
        Assert.True(GLProp.DefaultOf(typeof(DepthBufferFunctionProp)).Equals(new DepthBufferFunctionProp(CompareFunction.Always)));
        Assert.Throws<ArgumentOutOfRangeException>(() => GLProp.DefaultOf(typeof(string)));

        Assert.Equal(FaceMode.None, ((CullingProp)CullMode.None).FaceMode);
        // CullCounterClockwiseFace sets Clockwise, the mirror of the rasterizer case above.
        Assert.True(((CullingProp)CullMode.CullCounterClockwiseFace).Clockwise);
        Assert.Equal(PolygonFillType.Fill, ((FillProp)FillMode.Solid).FillType);
        Assert.Same(BlendState.Opaque, ((BlendStateProp)BlendState.Opaque).BlendState);
        Assert.Equal(CompareFunction.Less, ((DepthBufferFunctionProp)CompareFunction.Less).Function);
        Assert.False(((DepthTestProp)false).Enabled);
        // Converting a rectangle enables the scissor with that rectangle.
        ScissorProp scissor = new Rectangle(1, 2, 3, 4);
        Assert.True(scissor.Enabled);
        Assert.Equal(new Rectangle(1, 2, 3, 4), scissor.ScissorRectangle);
    }

    [Fact]
    public void ApplySendsChangedStateAndSkipsTheRestUnlessForced()
    {
        GLThread.Run(() =>
        {
            // Every prop is set away from its default, so each query below has a change to detect.
            var props = new GLProps
            {
                BlendState = BlendState.Additive,
                Culling = new CullingProp(FaceMode.Front, clockwise: true),
                DepthBias = new DepthBiasProp(depthBias: 0.5f, slopeScaleDepthBias: 2f),
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWrite = false,
                DepthClip = false,
                DepthTest = false,
                Fill = new FillProp(PolygonFillType.Line),
                Scissor = new Rectangle(4, 8, 16, 20),
            };
            // The finally block forces the frame's own props back into GL, so later tests on the
            // shared thread find GL matching Frame.Props.
            try
            {
                LyBackend.ApplyGLProps(props);

                Assert.True(GLQuery.IsEnabled(GL_BLEND));
                Assert.Equal((int)BlendEquationMode.FuncAdd, GLQuery.Integer(GL_BLEND_EQUATION_RGB));
                Assert.Equal((int)BlendingFactor.SrcAlpha, GLQuery.Integer(GL_BLEND_SRC_RGB));
                Assert.Equal((int)BlendingFactor.One, GLQuery.Integer(GL_BLEND_DST_RGB));
                Assert.True(GLQuery.IsEnabled(GL_CULL_FACE));
                Assert.Equal((int)GLFaceMode.Front, GLQuery.Integer(GL_CULL_FACE_MODE));
                Assert.Equal((int)FrontFaceDirection.Cw, GLQuery.Integer(GL_FRONT_FACE));
                Assert.True(GLQuery.IsEnabled(GL_POLYGON_OFFSET_FILL));
                Assert.Equal(2f, GLQuery.Float(GL_POLYGON_OFFSET_FACTOR));
                // The depth bias is sent as polygon offset units scaled by 2 to the 23rd, so 0.5
                // becomes 4194304; the slope scale becomes the factor unchanged.
                Assert.Equal(0.5f * (1 << 23), GLQuery.Float(GL_POLYGON_OFFSET_UNITS));
                Assert.Equal((int)DepthFunction.Lequal, GLQuery.Integer(GL_DEPTH_FUNC));
                Assert.Equal(0, GLQuery.Integer(GL_DEPTH_WRITEMASK));
                // DepthClip maps inversely onto GL_DEPTH_CLAMP: clipping off means clamping on.
                Assert.True(GLQuery.IsEnabled(GL_DEPTH_CLAMP));
                Assert.False(GLQuery.IsEnabled(GL_DEPTH_TEST));
                Assert.Equal([(int)PolygonFillType.Line, (int)PolygonFillType.Line], GLQuery.Integers(GL_POLYGON_MODE, 2));
                Assert.True(GLQuery.IsEnabled(GL_SCISSOR_TEST));
                // GL's scissor box starts at the bottom left, so a top-left y of 8 with height 20
                // becomes 64 - 28 = 36.
                Assert.Equal([4, GLThread.Size - (8 + 20), 16, 20], GLQuery.Integers(GL_SCISSOR_BOX, 4));

                // Depth testing is switched on directly in GL; the next apply sends only the
                // changed blend state, so GL keeps this value.
                GLQuery.Enable(GL_DEPTH_TEST);
                props.BlendState.BlendState = BlendState.Opaque;
                LyBackend.ApplyGLProps(props);
                Assert.False(GLQuery.IsEnabled(GL_BLEND));
                Assert.True(GLQuery.IsEnabled(GL_DEPTH_TEST));

                // Forcing resends every prop, which turns the depth test off again.
                LyBackend.ApplyGLProps(props, force: true);
                Assert.False(GLQuery.IsEnabled(GL_DEPTH_TEST));

                // Back to defaults: the states turned on above are turned off, and depth testing,
                // on by default, stays enabled.
                props.SetAll(new GLProps());
                LyBackend.ApplyGLProps(props);
                Assert.False(GLQuery.IsEnabled(GL_DEPTH_CLAMP));
                Assert.False(GLQuery.IsEnabled(GL_POLYGON_OFFSET_FILL));
                Assert.False(GLQuery.IsEnabled(GL_SCISSOR_TEST));
                Assert.True(GLQuery.IsEnabled(GL_DEPTH_TEST));

                // A scissor without a rectangle, as one made before the device exists, still turns the test on.
                props.Scissor.ScissorRectangle = null;
                props.Scissor.Enabled = true;
                LyBackend.ApplyGLProps(props);
                Assert.True(GLQuery.IsEnabled(GL_SCISSOR_TEST));
            }
            finally
            {
                LyBackend.ApplyGLProps(Frame.Props, force: true);
            }
        });
    }
}
