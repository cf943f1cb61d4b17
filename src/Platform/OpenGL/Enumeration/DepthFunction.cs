/*
 * OpenGL depth comparisons; LyGLGraphics maps each MonoGame CompareFunction onto one of them.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum DepthFunction
{
    Never    = 0x0200,
    Less     = 0x0201,
    Equal    = 0x0202,
    Lequal   = 0x0203,
    Greater  = 0x0204,
    Notequal = 0x0205,
    Gequal   = 0x0206,
    Always   = 0x0207,
}
