/*
 * Maps the backend's FaceMode to the OpenGL face enum. None becomes 0, and any value not listed
 * throws ArgumentOutOfRangeException.
 */
using Solteto.Backend.Platform.OpenGL.Enumeration;
using Microsoft.Xna.Framework.Graphics;

namespace Solteto.Backend.Platform.OpenGL;

internal static class FaceModeExtensions
{
    internal static GLFaceMode ToGLFaceMode(this FaceMode faceMode) => faceMode switch
    {
        FaceMode.None         => 0,
        FaceMode.FrontAndBack => GLFaceMode.FrontAndBack,
        FaceMode.Front        => GLFaceMode.Front,
        FaceMode.Back         => GLFaceMode.Back,
        _                     => throw new ArgumentOutOfRangeException(nameof(faceMode), faceMode, null)
    };
}
