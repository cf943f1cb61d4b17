/*
 * Index sizes that DrawElements reads from the element buffer, as GL constants.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum DrawElementsType
{
    UnsignedShort = 0x1403,
    UnsignedInt   = 0x1405,
}
