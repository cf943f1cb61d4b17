/*
 * Adapts a FieldInfo to DataMemberInfo, using the field's declared type as DataType and passing
 * visibility, reads and writes straight to the field.
 */
using System.Reflection;

namespace Solteto.Backend.Reflections;

public class FieldMemberInfo : DataMemberInfo
{
    public FieldMemberInfo(FieldInfo fieldInfo) : base(fieldInfo, fieldInfo.FieldType)
        => FieldInfo = fieldInfo;

    public FieldInfo FieldInfo { get; }
    public override bool IsPublic => FieldInfo.IsPublic;

    public override void SetValue(object? instance, object? value)
        => FieldInfo.SetValue(instance, value);

    public override object? GetValue(object? instance)
        => FieldInfo.GetValue(instance);
}
