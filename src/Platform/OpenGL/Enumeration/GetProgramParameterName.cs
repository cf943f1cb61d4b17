/*
 * Program properties for GetProgram; InfoLogLength is used to size the log.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum GetProgramParameterName
{
    LinkStatus    = 0x8B82,
    InfoLogLength = 0x8B84,
}
