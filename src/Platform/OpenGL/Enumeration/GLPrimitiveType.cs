/*
 * Primitive kinds for the DrawArrays and DrawElements calls, as GL constants.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum GLPrimitiveType
{
    Points        = 0x0000,
    Lines         = 0x0001,
    LineStrip     = 0x0003,
    Triangles     = 0x0004,
    TriangleStrip = 0x0005,
}
