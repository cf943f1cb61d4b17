/*
 * OpenGL blend factors, as GL constants, returned by LyGLGraphics.GetBlendFactor.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum BlendingFactor
{
    Zero                  = 0x0000,
    One                   = 0x0001,
    SrcColor              = 0x0300,
    OneMinusSrcColor      = 0x0301,
    SrcAlpha              = 0x0302,
    OneMinusSrcAlpha      = 0x0303,
    DstAlpha              = 0x0304,
    OneMinusDstAlpha      = 0x0305,
    DstColor              = 0x0306,
    OneMinusDstColor      = 0x0307,
    SrcAlphaSaturate      = 0x0308,
    /// <summary>
    /// MonoGame's Blend.BlendFactor and InverseBlendFactor map to these two, which read GL's
    /// constant blend colour.
    /// </summary>
    ConstantColor         = 0x8001,
    OneMinusConstantColor = 0x8002,
}
