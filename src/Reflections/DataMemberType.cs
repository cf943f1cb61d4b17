/*
 * Tells whether a data member is a field, a property, or neither.
 */
namespace Solteto.Backend.Reflections;

public enum DataMemberType
{
    None,
    Field,
    Property,
}
