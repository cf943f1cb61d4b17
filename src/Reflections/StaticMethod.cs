using System;
using System.Globalization;
using System.Reflection;

namespace Solteto.Backend.Reflections;

public class StaticMethod(MethodInfo method) : MethodInfo
{
    private MethodInfo bg = method;
    public object Invoke(params object[] args)
    {
        return bg.Invoke(null, args);
    }
    public override object[] GetCustomAttributes(bool inherit) => bg.GetCustomAttributes(inherit);
    public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        => bg.GetCustomAttributes(attributeType, inherit);
    public override bool IsDefined(Type attributeType, bool inherit) => bg.IsDefined(attributeType, inherit);

    public override Type DeclaringType => bg.DeclaringType;

    public override string Name => bg.Name;

    public override Type ReflectedType => bg.ReflectedType;

    public override MethodImplAttributes GetMethodImplementationFlags() => bg.GetMethodImplementationFlags();

    public override ParameterInfo[] GetParameters() => bg.GetParameters();

    public override object Invoke(
        object obj, BindingFlags invokeAttr, Binder binder,
        object[] parameters, CultureInfo culture) => bg.Invoke(obj, invokeAttr, binder, parameters, culture);

    public override MethodAttributes Attributes => bg.Attributes;

    public override RuntimeMethodHandle MethodHandle => bg.MethodHandle;
    public override MethodInfo GetBaseDefinition() => bg.GetBaseDefinition();

    public override ICustomAttributeProvider ReturnTypeCustomAttributes => bg.ReturnTypeCustomAttributes;
    public override Type ReturnType => bg.ReturnType;

}
