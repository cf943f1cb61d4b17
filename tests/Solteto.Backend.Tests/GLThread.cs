/*
 * One MonoGame DesktopGL game for the whole run, on one thread that does all GL work: the game's
 * GL context is current there, and MainThreadHook takes it as the main thread because LyBackend is
 * initialized there first. Tests hand their GL work to Run.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Solteto.Backend;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Solteto.Backend.Tests;

internal static class GLThread
{
    public const int Size = 64;

    private static readonly BlockingCollection<Action> Work = new();
    // Started outside the type initializer, so the GL thread can set the fields below.
    private static readonly Lazy<Exception> StartFailure = new(Start);

    public static Game Game { get; private set; }
    public static GraphicsDevice Device => Game.GraphicsDevice;
    public static string InitializeLog { get; private set; }
    public static Thread Thread { get; private set; }

    private static Exception Start()
    {
        Exception failure = null;
        using var started = new ManualResetEventSlim();
        Thread = new Thread(() =>
        {
            try
            {
                Game = new Game();
                _ = new GraphicsDeviceManager(Game) { PreferredBackBufferWidth = Size, PreferredBackBufferHeight = Size };
                Game.RunOneFrame();

                var log = new StringWriter();
                var console = Console.Out;
                Console.SetOut(log);
                try { LyBackend.Initialize(() => Game.GraphicsDevice); }
                finally { Console.SetOut(console); }
                InitializeLog = log.ToString();
                // MainThreadHook takes the first thread that reads its thread id as the main thread.
                LyBackend.Threading.AssertIsMainThread();
            }
            catch (Exception e)
            {
                failure = e;
            }
            started.Set();
            foreach (var work in Work.GetConsumingEnumerable())
                work();
        }) { IsBackground = true };
        Thread.Start();
        started.Wait();
        return failure;
    }

    public static T Run<T>(Func<T> work)
    {
        if (StartFailure.Value != null)
            throw new InvalidOperationException("The test game did not start", StartFailure.Value);
        var result = new TaskCompletionSource<T>();
        Work.Add(() =>
        {
            try { result.SetResult(work()); }
            catch (Exception e) { result.SetException(e); }
        });
        return result.Task.GetAwaiter().GetResult();
    }

    public static void Run(Action work) => Run(() => { work(); return 0; });

    /// <summary>
    /// The back buffer's pixel at (x, y), top-left origin.
    /// </summary>
    public static Color Pixel(int x, int y)
    {
        var pixels = new Color[Size * Size];
        Device.GetBackBufferData(pixels);
        return pixels[y * Size + x];
    }
}

/// <summary>
/// Direct GL queries, to read back the state that the backend sent.
/// </summary>
internal static class GLQuery
{
    private const string Library = "libGL.so.1";

    [DllImport(Library, EntryPoint = "glIsEnabled")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool IsEnabled(int cap);

    [DllImport(Library, EntryPoint = "glEnable")]
    public static extern void Enable(int cap);

    [DllImport(Library, EntryPoint = "glIsBuffer")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool IsBuffer(int buffer);

    [DllImport(Library, EntryPoint = "glGetIntegerv")]
    private static extern void GetIntegerv(int name, int[] data);

    [DllImport(Library, EntryPoint = "glGetFloatv")]
    private static extern void GetFloatv(int name, float[] data);

    public static int[] Integers(int name, int count = 1)
    {
        var data = new int[Math.Max(count, 4)];
        GetIntegerv(name, data);
        return data[..count];
    }

    public static int Integer(int name) => Integers(name)[0];

    public static float Float(int name)
    {
        var data = new float[16];
        GetFloatv(name, data);
        return data[0];
    }
}
