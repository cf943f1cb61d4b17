/*
 * Component types for pixel transfers, valued as OpenGL constants.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum PixelType
{
    UnsignedByte = 0x1401,
}
