/*
 * Adapts a PropertyInfo to DataMemberInfo, handing the property type to the base and forwarding
 * value reads and writes to the property.
 */
using System.Reflection;

namespace Solteto.Backend.Reflections;

public class PropertyMemberInfo : DataMemberInfo
{
    public PropertyMemberInfo(PropertyInfo propertyInfo) : base(propertyInfo, propertyInfo.PropertyType)
    {
        PropertyInfo = propertyInfo;
    }

    public PropertyInfo PropertyInfo { get; }

    /// <summary>
    /// The getter decides when present, so a private getter with a public setter reports false. The
    /// setter is consulted only for write-only properties.
    /// </summary>
    public override bool IsPublic => PropertyInfo.GetMethod?.IsPublic ?? PropertyInfo.SetMethod!.IsPublic;

    public override object GetValue(object instance)
    {
        return PropertyInfo.GetValue(instance);
    }

    public override void SetValue(object instance, object value)
    {
        PropertyInfo.SetValue(instance, value);
    }
}
