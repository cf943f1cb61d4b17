/*
 * xUnit tests that run backend code through GLThread.Run and check the results. The first class
 * checks LyBackend.Compatibilities against the values MonoGame keeps in non-public members, read
 * by reflection. It also checks that queued work waits for LyBackend.Update and that the refresh
 * rate matches SDL's own answer. MainThreadHookTests check that work submitted on the main thread
 * runs at once and work from other threads is queued. Queued work and disposals then run in order
 * when Update is called on the main thread, and main-thread-only calls throw elsewhere.
 */
using Microsoft.Xna.Framework.Graphics;

using Solteto.Backend.Platform;
using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Reflections;

using Xunit;

namespace Solteto.Backend.Tests;

public class BackendTests
{
    [Fact]
    public void InitializeReadsTheDeviceAndRunsQueuedWork()
    {
        GLThread.Run(() =>
        {
            var capabilities = Properties.Read<object>(GLThread.Device, "GraphicsCapabilities");
            var compatibilities = LyBackend.Compatibilities;

            Assert.Equal(Fields.Read<int>(GLThread.Device, "glMajorVersion"), compatibilities.GLMajorVersion);
            Assert.True(compatibilities.GLMajorVersion >= 2);
            // Compares each Support flag except None with MonoGame's Supports property of the same
            // name.
            foreach (var support in Enum.GetValues<Compatibilities.Support>().Where(s => s != Compatibilities.Support.None))
                Assert.Equal(Properties.Read<bool>(capabilities, $"Supports{support}"), compatibilities.CheckSupport(support));
            // None asks for nothing, so it always counts as supported.
            Assert.True(compatibilities.CheckSupport(Compatibilities.Support.None));
            // Expects this pair of flags, checked together, not to count as supported.
            Assert.False(compatibilities.CheckSupport(Compatibilities.Support.Instancing | Compatibilities.Support.Pvrtc));
            Assert.True(Compatibilities.MaxTextureSlots >= 8);
            Assert.True(Compatibilities.MaxVertexBuffers >= 8);
            Assert.IsType<MainThreadHook>(LyBackend.Threading);

            var ran = false;
            // nextUpdateLoop defers the action even on the main thread, so it runs only at the
            // next LyBackend.Update.
            LyBackend.Threading.SubmitToMainThread(() => ran = true, nextUpdateLoop: true);
            Assert.False(ran);
            LyBackend.Update();
            Assert.True(ran);
        });

        // Initialize has to write both trace lines while GLThread captures its log.
        Assert.Contains("[TRACE] LyBackend: Initializing LyBackend", GLThread.InitializeLog);
        Assert.Contains("[TRACE] LyBackend: Finished Initializing LyBackend", GLThread.InitializeLog);
    }

    [Fact]
    public void GetRefreshRateReadsTheDisplayOfTheWindow()
    {
        var rate = GLThread.Run(LyGLApi.GetRefreshRate);
        var expected = GLThread.Run(() =>
        {
            // Asks SDL directly for the current mode of the display that holds the window, so the
            // result is independent of LyGLApi.
            Sdl.SDL_GetCurrentDisplayMode(Sdl.SDL_GetWindowDisplayIndex(GLThread.Game.Window.Handle), out var mode);
            return mode.RefreshRate;
        });
        Assert.Equal(expected, rate);
    }

    private static class Sdl
    {
        /// <summary>
        /// This is the Linux SDL2 library name, so these imports resolve only where that file can
        /// be loaded.
        /// </summary>
        private const string Library = "libSDL2-2.0.so.0";

        /// <summary>
        /// Fields in SDL_DisplayMode's order, so SDL_GetCurrentDisplayMode fills them in place.
        /// </summary>
        public struct Mode
        {
            public uint Format;
            public int Width, Height, RefreshRate;
            public nint DriverData;
        }

        [System.Runtime.InteropServices.DllImport(Library)]
        public static extern int SDL_GetWindowDisplayIndex(nint window);

        [System.Runtime.InteropServices.DllImport(Library)]
        public static extern int SDL_GetCurrentDisplayMode(int displayIndex, out Mode mode);
    }
}

public class MainThreadHookTests
{
    /// <summary>
    /// The hook is built on GLThread's thread, and the tests below treat that thread as its main
    /// thread.
    /// </summary>
    private readonly MainThreadHook hook = GLThread.Run(() => new MainThreadHook());

    [Fact]
    public void SubmitRunsAtOnceOnTheMainThreadAndQueuesElsewhere()
    {
        var log = new List<string>();
        GLThread.Run(() =>
        {
            hook.SubmitToMainThread(() => log.Add("now"), () => log.Add("now done"));
            hook.SubmitToMainThread(() => 42, value => log.Add($"produced {value}"));
            hook.SubmitToMainThread(() => log.Add("next"), nextUpdateLoop: true);
        });
        hook.SubmitToMainThread(() => log.Add($"queued on {Environment.CurrentManagedThreadId}"));
        hook.SubmitToMainThread(() => "late", text => log.Add(text));

        // Work submitted on the main thread without nextUpdateLoop runs at once, with its callback
        // right after; the function overload passes its result, here 42, to the callback.
        Assert.Equal(["now", "now done", "produced 42"], log);
        GLThread.Run(hook.Update);
        // Update first runs the work deferred to the next loop, then the work from the other
        // thread in submission order. The work runs on the main thread's id, and the callback
        // receives the "late" result.
        Assert.Equal(["now", "now done", "produced 42", "next", $"queued on {GLThread.Thread.ManagedThreadId}", "late"], log);
    }

    [Fact]
    public void MainThreadOnlyWorkFailsElsewhere()
    {
        GLThread.Run(hook.AssertIsMainThread);
        // Off the main thread, both the assertion and Update throw an InvalidOperationException.
        Assert.Throws<InvalidOperationException>(hook.AssertIsMainThread);
        Assert.Throws<InvalidOperationException>(hook.Update);
        Assert.False(hook.IsMainThread);
    }

    [Fact]
    public void DisposeOfDisposesOnTheMainThread()
    {
        var disposable = new Disposable();
        hook.DisposeOf(disposable);
        // Disposal from another thread is queued and does not happen during the call.
        Assert.Null(disposable.DisposedOn);

        GLThread.Run(hook.Update);
        // The object is disposed during the next Update, on the main thread.
        Assert.Equal(GLThread.Thread.ManagedThreadId, disposable.DisposedOn);
    }

    private class Disposable : IDisposable
    {
        public int? DisposedOn { get; private set; }

        public void Dispose() => DisposedOn = Environment.CurrentManagedThreadId;
    }
}
