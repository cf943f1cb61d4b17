/*
 * Reaches MonoGame's internal SDL types by name through reflection and exposes the game window,
 * its handle and selected SDL functions as typed delegates. Static fields initialize in the order
 * written, so each type lookup runs before the fields that read from it.
 */
using System.Runtime.CompilerServices;
using Solteto.Backend.Reflections;
using Microsoft.Xna.Framework;
using MonoGame.OpenGL;

namespace Solteto.Backend.Platform.Sdl;

internal static class LySdl
{
    public static nint SdlHandle => GameWindow.Handle;
    
    private static Type SdlType = Classes.GetType("Sdl",            typeof(IWindowInfo).Assembly);
    private static Type SdlGameWindowType = Classes.GetType("SdlGameWindow", typeof(IWindowInfo).Assembly);
    private static Type SdlGlType = Classes.GetNestedType(SdlType, "GL");
    private static Type SdlDisplayType = Classes.GetNestedType(SdlType, "Display");
    
    public static GameWindow GameWindow = Fields.Read<GameWindow>(SdlGameWindowType, "Instance");
    
    public static class Display
    {
        /// <summary>
        /// Unsafe.As reinterprets the stored delegate with no type check, so the signatures
        /// declared in Delegates must match the SDL functions exactly.
        /// </summary>
        public static Delegates.GetWindowDisplayIndex GetWindowDisplayIndex  = Unsafe.As<Delegates.GetWindowDisplayIndex>(Fields.Read<Delegate>(SdlDisplayType, "SDL_GetWindowDisplayIndex"));
        public static Delegates.GetCurrentDisplayMode GetCurrentDisplayMode  = Unsafe.As<Delegates.GetCurrentDisplayMode>(Fields.Read<Delegate>(SdlDisplayType, "SDL_GetCurrentDisplayMode"));
        
    }

    public static class Delegates
    {
        public delegate int GetWindowDisplayIndex(nint handle);
        public delegate int GetCurrentDisplayMode(int displayIndex, out DisplayMode mode);
        public delegate nint GetProcAddressDelegate(string proc);
    }

    public static Delegates.GetProcAddressDelegate GetProcAddress = Unsafe.As<Delegates.GetProcAddressDelegate>(Fields.Read<Delegate>(SdlGlType, "GetProcAddress"));
    
}
