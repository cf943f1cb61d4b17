/*
 * Buffer bits that can be OR-ed together so one Clear call clears several buffers.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

[Flags]
public enum ClearBufferMask
{
    DepthBufferBit   = 0x0100,
    StencilBufferBit = 0x0400,
    ColorBufferBit   = 0x4000,
}
