namespace Solteto.Backend;

/// <summary>
/// Runs work on the main thread, the one that owns the GL context.
/// </summary>
public interface IMainThreadHook
{
    void AssertIsMainThread();

    void SubmitToMainThread(Action action, Action? callback = null);

    void SubmitToMainThread(Action action, bool nextUpdateLoop, Action? callback = null);

    void Update();

    void DisposeOf(IDisposable disposable);
}
