using System.Runtime.InteropServices;

namespace Solteto.Backend.Platform.Sdl;

/// <summary>
/// SDL_DisplayMode, field for field in SDL's order, as SDL_GetCurrentDisplayMode fills it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct DisplayMode
{
    public uint Format;
    public int Width;
    public int Height;
    public int RefreshRate;
    public nint DriverData;
}
