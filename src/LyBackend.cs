/*
 * Acts as the static entry point of the backend. Initialize must run before anything reads
 * Threading or Compatibilities, which stay null until then. It loads the GL entry points, builds
 * Compatibilities from one call to the device factory, and installs the given hook or a new
 * MainThreadHook. GraphicsDevice calls the stored factory on every access. Update drains queued
 * main-thread work.
 */
using Solteto.Backend.Platform;
using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Props;
using Solteto.Backend.Render;
using Solteto.Logging;

using Microsoft.Xna.Framework.Graphics;

namespace Solteto.Backend;

public static class LyBackend
{
    /// <summary>
    /// Gets the GraphicsDevice.
    /// </summary>
    internal static GraphicsDevice GraphicsDevice
        => graphicsDeviceFactory.Invoke();
    
    public static class Dependencies
    {
        /// <summary>
        /// Gives a handle on the MonoGame assembly, taken from one of its types.
        /// </summary>
        public static readonly System.Reflection.Assembly MonoGame = typeof(MonoGame.Framework.Utilities.MonoGamePlatform).Assembly;
    }
    
    private static readonly Logger Logger = LoggerFactory.GetLogger();

    public static Compatibilities Compatibilities { get; private set; } = null!;
    public static IMainThreadHook Threading { get; private set; } = null!;

    /// <summary>
    /// Until Initialize replaces it, this factory returns null.
    /// </summary>
    private static Func<GraphicsDevice> graphicsDeviceFactory = () => null!;

    public static void Initialize(Func<GraphicsDevice> device, IMainThreadHook? mainThreadHook = null)
    {
        Logger.Trace("Initializing LyBackend");
        LyGLApi.Delegates.LoadEntryPoints();
        Compatibilities = new Compatibilities(device());
        Threading = mainThreadHook ?? new MainThreadHook();
        
        graphicsDeviceFactory = device;

        Logger.Trace("Finished Initializing LyBackend");
    }
    
    public static void ApplyGLProps(GLProps glProps, bool force = false)
    {
        // Throws when called off the main thread, instead of queuing the props.
        Threading.AssertIsMainThread();
        glProps.Apply(force);
    }
    
    /// <summary>
    /// Update loop that'll process events.
    /// </summary>
    public static void Update() 
        => Threading.Update();
}
