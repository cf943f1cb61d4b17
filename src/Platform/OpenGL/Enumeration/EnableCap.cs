namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum EnableCap
{
    CullFace          = 0x0B44,
    DepthTest         = 0x0B71,
    Blend             = 0x0BE2,
    ScissorTest       = 0x0C11,
    PolygonOffsetFill = 0x8037,
    // GL_DEPTH_CLAMP: enabled, it turns depth clipping off.
    DepthClip         = 0x864F,
}
