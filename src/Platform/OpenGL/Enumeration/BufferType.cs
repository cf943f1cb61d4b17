/*
 * Buffer binding targets for BindBuffer and BufferData, as GL constants.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum BufferType
{
    ArrayBuffer               = 0x8892,
    IndexedElementArrayBuffer = 0x8893,
}
