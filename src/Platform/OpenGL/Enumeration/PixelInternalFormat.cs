/*
 * Texture storage formats for TexImage2D and CompressedTexImage2D, as GL constants.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum PixelInternalFormat
{
    Rgba8                    = 0x8058,
    CompressedRgbS3tcDxt1Ext = 0x83F0,
}
