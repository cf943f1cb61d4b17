/*
 * Bit flags for reflection lookups; None is zero and each other value is one bit.
 */
namespace Solteto.Backend.Reflections;

[Flags]
public enum InheritFlags
{
    None            = 0,
    IncludeSystem   = 1 << 0,
    IncludeBase     = 1 << 1,
    ExcludeAbstract = 1 << 2,
}
