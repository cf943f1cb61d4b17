/*
 * Component types that VertexAttribPointer accepts, valued as OpenGL constants.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum VertexAttribPointerType
{
    UnsignedByte = 0x1401,
    Short        = 0x1402,
    Float        = 0x1406,
    HalfFloat    = 0x140B,
}
