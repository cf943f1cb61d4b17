/*
 * Targets for GenerateMipmap, valued as OpenGL constants.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum GenerateMipmapTarget
{
    Texture2D = 0x0DE1,
}
