/*
 * Texture filter parameters for TexParameter, valued as OpenGL constants.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum TextureParameterName
{
    TextureMagFilter = 0x2800,
    TextureMinFilter = 0x2801,
}
