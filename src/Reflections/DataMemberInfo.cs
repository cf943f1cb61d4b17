/*
 * Wraps a field or property MemberInfo as a member whose value can be read and written, and
 * records its value type in DataType. Identity details are copied from the wrapped member when the
 * wrapper is built, and attribute queries are forwarded to it. Subclasses supply GetValue,
 * SetValue and IsPublic.
 */
using System.Reflection;

namespace Solteto.Backend.Reflections;

public abstract class DataMemberInfo : MemberInfo
{
    public abstract bool IsPublic { get; }

    protected DataMemberInfo(MemberInfo memberInfo, Type dataType)
    {
        MemberInfo = memberInfo;
        Name = memberInfo.Name;
        DeclaringType = memberInfo.DeclaringType;
        MemberType = memberInfo.MemberType;
        ReflectedType = memberInfo.ReflectedType;
        DataType = dataType;
    }
    
    public MemberInfo MemberInfo { get; }
    public override string Name { get; }
    public override Type DeclaringType { get; }
    public override MemberTypes MemberType { get; }
    public override Type ReflectedType { get; }
    public Type DataType { get; }

    public override object[] GetCustomAttributes(bool inherit)
        => MemberInfo.GetCustomAttributes(inherit);

    public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        => MemberInfo.GetCustomAttributes(attributeType, inherit);

    public override bool IsDefined(Type attributeType, bool inherit)
        => MemberInfo.IsDefined(attributeType, inherit);

    public bool HasAttribute<T>() where T : Attribute
        => MemberInfo.GetCustomAttribute<T>() is not null;
    

    public abstract object? GetValue(object? instance);
    
    /// <summary>
    /// The cast throws InvalidCastException when the stored value is of another type.
    /// </summary>
    public T? GetValue<T>(object? instance)
        => (T?)GetValue(instance);

    public abstract void SetValue(object? instance, object? value);

    
    /// <summary>
    /// Two wrappers are equal when they wrap equal MemberInfo objects, and the hash code comes from
    /// that same member, so equality and hashing agree in sets and dictionaries.
    /// </summary>
    public override bool Equals(object? obj) 
        => obj is DataMemberInfo info && MemberInfo.Equals(info.MemberInfo);

    public override int GetHashCode()
        => MemberInfo.GetHashCode();
}
