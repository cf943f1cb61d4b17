/*
 * Row alignment settings that PixelStore sets for uploads and reads.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum PixelStoreParameter
{
    UnpackAlignment = 0x0CF5,
    PackAlignment   = 0x0D05,
}
