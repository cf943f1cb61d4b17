/*
 * Polygon rasterisation modes for PolygonMode, valued as OpenGL constants.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum PolygonFillType
{
    Line = 0x1B01,
    Fill = 0x1B02,
}
