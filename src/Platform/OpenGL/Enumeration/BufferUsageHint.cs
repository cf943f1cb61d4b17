/*
 * Usage hints that BufferData passes to OpenGL, as GL constants.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum BufferUsageHint
{
    StaticDraw = 0x88E4,
}
