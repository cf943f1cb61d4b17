namespace Solteto.Backend.Platform.OpenGL.Enumeration;

/// <summary>
/// The backend's own face choice; FaceModeExtensions maps it to GLFaceMode.
/// </summary>
public enum FaceMode
{
    None,
    Front,
    Back,
    FrontAndBack,
}
