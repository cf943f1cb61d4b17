namespace Solteto.Backend.Attributes;

/// <summary>
/// Marks the implementor that replaces the given type marked with <see cref="NeedsMixinAttribute"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class MixinAttribute(Type replacing) : Attribute
{
    public Type Replacing { get; } = replacing;
}
