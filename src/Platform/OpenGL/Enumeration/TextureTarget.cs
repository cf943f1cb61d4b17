/*
 * Texture binding targets for BindTexture and image calls, as GL constants.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum TextureTarget
{
    Texture2D      = 0x0DE1,
    Texture3D      = 0x806F,
    TextureCubeMap = 0x8513,
}
