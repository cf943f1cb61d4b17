/*
 * Scalar limits that the GetInteger delegate queries from OpenGL.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum GetPName
{
    MaxVertexAttribs             = 0x8869,
    MaxCombinedTextureImageUnits = 0x8B4D,
}
