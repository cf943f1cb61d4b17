/*
 * OpenGL blend equations, as GL constants, which LyGLGraphics maps MonoGame's BlendFunction onto.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum BlendEquationMode
{
    FuncAdd             = 0x8006,
    Min                 = 0x8007,
    Max                 = 0x8008,
    FuncSubtract        = 0x800A,
    FuncReverseSubtract = 0x800B,
}
