namespace Solteto.Backend.Reflections;

/// <summary>
/// Private is 0, so OR-ing it in adds nothing.
/// </summary>
[Flags]
public enum Visibility
{
    Private   = 0,
    Public    = 1 << 0,
    Protected = 1 << 1,
    Internal  = 1 << 2,
}
