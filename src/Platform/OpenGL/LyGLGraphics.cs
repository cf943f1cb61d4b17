/*
 * Maps MonoGame's render-state enums to OpenGL's, and counts the vertices or indices that drawing
 * a number of primitives takes.
 */
using Solteto.Backend.Platform.OpenGL.Enumeration;
using Microsoft.Xna.Framework.Graphics;

namespace Solteto.Backend.Platform.OpenGL;

/// <summary>
/// These are pure lookups with no GL calls. Each switch throws an ArgumentOutOfRangeException,
/// naming the argument, for any value it does not list.
/// </summary>
internal static class LyGLGraphics
{
    /// <summary>
    /// MonoGame's five blend functions map one to one onto GL equations; Subtract becomes
    /// FuncSubtract, and ReverseSubtract becomes FuncReverseSubtract.
    /// </summary>
    internal static BlendEquationMode GetBlendEquationMode(BlendFunction function) => function switch
    {
        BlendFunction.Add             => BlendEquationMode.FuncAdd,
        BlendFunction.Subtract        => BlendEquationMode.FuncSubtract,
        BlendFunction.ReverseSubtract => BlendEquationMode.FuncReverseSubtract,
        BlendFunction.Min             => BlendEquationMode.Min,
        BlendFunction.Max             => BlendEquationMode.Max,
        _                             => throw new ArgumentOutOfRangeException(nameof(function), function, null)
    };

    /// <summary>
    /// Maps each MonoGame blend to the GL factor with the same meaning; the Inverse forms become
    /// GL's OneMinus factors.
    /// </summary>
    internal static BlendingFactor GetBlendFactor(Blend blend) => blend switch
    {
        Blend.Zero                    => BlendingFactor.Zero,
        Blend.One                     => BlendingFactor.One,
        Blend.SourceColor             => BlendingFactor.SrcColor,
        Blend.InverseSourceColor      => BlendingFactor.OneMinusSrcColor,
        Blend.SourceAlpha             => BlendingFactor.SrcAlpha,
        Blend.InverseSourceAlpha      => BlendingFactor.OneMinusSrcAlpha,
        Blend.DestinationColor        => BlendingFactor.DstColor,
        Blend.InverseDestinationColor => BlendingFactor.OneMinusDstColor,
        Blend.DestinationAlpha        => BlendingFactor.DstAlpha,
        Blend.InverseDestinationAlpha => BlendingFactor.OneMinusDstAlpha,
        Blend.BlendFactor             => BlendingFactor.ConstantColor,
        Blend.InverseBlendFactor      => BlendingFactor.OneMinusConstantColor,
        Blend.SourceAlphaSaturation   => BlendingFactor.SrcAlphaSaturate,
        _                             => throw new ArgumentOutOfRangeException(nameof(blend), blend, null)
    };

    /// <summary>
    /// LessEqual, GreaterEqual and NotEqual become Lequal, Gequal and Notequal; the other five keep
    /// their names.
    /// </summary>
    internal static DepthFunction GetDepthFunction(CompareFunction function) => function switch
    {
        CompareFunction.Always       => DepthFunction.Always,
        CompareFunction.Never        => DepthFunction.Never,
        CompareFunction.Less         => DepthFunction.Less,
        CompareFunction.LessEqual    => DepthFunction.Lequal,
        CompareFunction.Equal        => DepthFunction.Equal,
        CompareFunction.GreaterEqual => DepthFunction.Gequal,
        CompareFunction.Greater      => DepthFunction.Greater,
        CompareFunction.NotEqual     => DepthFunction.Notequal,
        _                            => throw new ArgumentOutOfRangeException(nameof(function), function, null)
    };

    /// <summary>
    /// Returns how many vertices or indices primitiveCount primitives use: lists take a fixed
    /// number per primitive, and strips share all but the first. Two Triangles give 6, two
    /// TriangleStrip give 4, three Lines give 6 and three LineStrip give 4.
    /// </summary>
    internal static int GetElementCountArray(GLPrimitiveType primitiveType, int primitiveCount) => primitiveType switch
    {
        GLPrimitiveType.Triangles     => primitiveCount * 3,
        GLPrimitiveType.TriangleStrip => primitiveCount + 2,
        GLPrimitiveType.Lines         => primitiveCount * 2,
        GLPrimitiveType.LineStrip     => primitiveCount + 1,
        GLPrimitiveType.Points        => primitiveCount,
        _                             => throw new ArgumentOutOfRangeException(nameof(primitiveType), primitiveType, null)
    };
}
