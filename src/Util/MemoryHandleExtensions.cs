/*
 * Exposes a pinned MemoryHandle's raw pointer as nint for buffer uploads.
 */
using System.Buffers;
using System.Runtime.CompilerServices;

namespace Solteto.Backend.Util;

internal static class MemoryHandleExtensions
{
    internal static unsafe nint IntPtr(this MemoryHandle handle) => (nint)handle.Pointer;
}
