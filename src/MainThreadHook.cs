using System.Collections.Concurrent;

namespace Solteto.Backend;

/// <summary>
/// Hook that'll return a function / Task on main thread.
/// </summary>
public class MainThreadHook : IMainThreadHook
{
    private static readonly int MainThreadID = Environment.CurrentManagedThreadId;

    /// <summary>
    /// Pending main thread queue
    /// </summary>
    private readonly ConcurrentQueue<Action> mainThreadTasks = new();

    /// <summary>
    /// Checks if current thread is main thread
    /// </summary>
    public bool IsMainThread
        => Environment.CurrentManagedThreadId == MainThreadID;

    /// <summary>
    /// Assert current thread is main thread
    /// </summary>
    /// <exception cref="InvalidOperationException">If not main thread</exception>
    public void AssertIsMainThread()
    {
        if (!IsMainThread)
        {
            throw new InvalidOperationException("Assertion failed, current thread is not the main thread.");
        }
    }

    /// <summary>
    /// Ensures returned object is on main thread
    /// </summary>
    /// <param name="producer">Getter of instance, ran on main thread</param>
    /// <param name="callback">Callback with new instance</param>
    /// <typeparam name="T">Instance type</typeparam>
    public void SubmitToMainThread<T>(Func<T> producer, Action<T>? callback = null)
        => SubmitToMainThread(producer, false, callback);

    public void SubmitToMainThread(Action action, Action? callback = null)
        => SubmitToMainThread(action, false, callback);

    /// <summary>
    /// Ensures returned object is on main thread, or the next main thread update
    /// </summary>
    /// <param name="producer">Getter of instance, ran on main thread</param>
    /// <param name="nextUpdateLoop">Get on the next update loop</param>
    /// <param name="callback">Callback with new instance</param>
    /// <typeparam name="T">Instance type</typeparam>
    public void SubmitToMainThread<T>(Func<T> producer, bool nextUpdateLoop, Action<T>? callback = null)
    {
        if(IsMainThread && !nextUpdateLoop)
        {
            T result = producer();
            callback?.Invoke(result);
        }
        else
        {
            mainThreadTasks.Enqueue(() =>
            {
                T result = producer();
                callback?.Invoke(result);
            });
        }
    }

    public void SubmitToMainThread(Action action, bool nextUpdateLoop, Action? callback = null)
    {
        if(IsMainThread && !nextUpdateLoop)
        {
            action();
            callback?.Invoke();
        }
        else
        {
            mainThreadTasks.Enqueue(() =>
            {
                action();
                callback?.Invoke();
            });
        }
    }

    /// <summary>
    /// Main thread queue, if it aint main up!
    /// </summary>
    public virtual void Update()
    {
        AssertIsMainThread();
        
        while (mainThreadTasks.TryDequeue(out Action? invoke))
        {
            invoke();
        }
    }

    public void DisposeOf(IDisposable disposable)
        => SubmitToMainThread(disposable.Dispose);

}
