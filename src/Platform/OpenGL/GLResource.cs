/*
 * Base for OpenGL objects. Each instance takes a sequence number from a static counter, and
 * Dispose queues deletion of the object on the main thread.
 */
namespace Solteto.Backend.Platform.OpenGL;

public abstract class GLResource : IDisposable
{


    private static ulong globalResourceIdCount = 0UL;
    private readonly ulong globalResourceID;

    public int ID { get; protected set; }

    
    protected GLResource() => globalResourceID = globalResourceIdCount++;

#region IDisposable

    public virtual void Dispose()
    {
        LyBackend.Threading.SubmitToMainThread(() => LyGLApi.Delete(this), true);
        GC.SuppressFinalize(this);
    }

#endregion

#region Override members

    public static bool operator ==(GLResource left,  GLResource right)
    {
        return left?.Equals(right) ?? right is null;
    }

    public static bool operator !=(GLResource left, GLResource right)
    {
        return !(left?.Equals(right) ?? right is null);
    }

    public override int GetHashCode()
    {
        return ID;
    }

    public override bool Equals(object? obj)
    {
        if(obj == null) return false;
        if(ReferenceEquals(this, obj)) return true;
        return obj is GLResource other && PropertyEquals(other);
    }

    /// <summary>
    /// Two resources are equal only when both the OpenGL ID and the per-instance sequence number
    /// match. Every constructor takes a new number, so two distinct instances compare equal only if
    /// a subclass overrides this method.
    /// </summary>
    protected virtual bool PropertyEquals(GLResource other)
    {
        return ID == other.ID && globalResourceID == other.globalResourceID;
    }

#endregion


}
