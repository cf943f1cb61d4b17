/*
 * The first texture unit; ActiveTexture takes this value plus an offset.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum TextureUnit
{
    Texture0 = 0x84C0,
}
