/*
 * Pixel layouts for TexImage2D and GetTexImage, as GL constants.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum PixelFormat
{
    Rgba = 0x1908,
}
