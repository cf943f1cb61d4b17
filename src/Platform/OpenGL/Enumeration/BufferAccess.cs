/*
 * Access modes for MapBuffer, valued as their OpenGL constants.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum BufferAccess
{
    ReadOnly = 0x88B8,
}
