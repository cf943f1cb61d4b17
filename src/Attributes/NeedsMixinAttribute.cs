namespace Solteto.Backend.Attributes;

/// <summary>
/// Marks a type that its implementor replaces wherever Classes and Constructors resolve types.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
public class NeedsMixinAttribute : Attribute
{
}
