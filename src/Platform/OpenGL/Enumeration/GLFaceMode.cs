/*
 * OpenGL face selectors used by CullFace and PolygonMode.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum GLFaceMode
{
    Front        = 0x0404,
    Back         = 0x0405,
    FrontAndBack = 0x0408,
}
