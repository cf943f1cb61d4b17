/*
 * Winding orders that FrontFace uses to decide which face is the front.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum FrontFaceDirection
{
    Cw  = 0x0900,
    Ccw = 0x0901,
}
