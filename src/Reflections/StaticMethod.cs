/*
 * Wraps an existing MethodInfo so it can be called without a target, forwarding every MethodInfo
 * member to the wrapped method. Its params Invoke passes null as the target, so it suits static
 * methods. All metadata queries return the wrapped method's answers.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Solteto.Backend.Reflections;

public class StaticMethod(MethodInfo method) : MethodInfo
{
    /// <summary>
    /// Captured from the primary constructor parameter and not reassigned afterwards.
    /// </summary>
    private MethodInfo baseMethod = method;
    /// <summary>
    /// Through a StaticMethod-typed reference, a two-argument call binds here rather than to
    /// MethodBase.Invoke(object, object[]). C# prefers an applicable method declared in the derived
    /// class, so both values become method arguments.
    /// </summary>
    public object Invoke(params object[] args)
    {
        return baseMethod.Invoke(null, args);
    }
    public override object[] GetCustomAttributes(bool inherit) => baseMethod.GetCustomAttributes(inherit);
    public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        => baseMethod.GetCustomAttributes(attributeType, inherit);
    public override bool IsDefined(Type attributeType, bool inherit) => baseMethod.IsDefined(attributeType, inherit);

    public override Type DeclaringType => baseMethod.DeclaringType;

    public override string Name => baseMethod.Name;

    public override Type ReflectedType => baseMethod.ReflectedType;

    public override MethodImplAttributes GetMethodImplementationFlags() => baseMethod.GetMethodImplementationFlags();

    public override ParameterInfo[] GetParameters() => baseMethod.GetParameters();

    /// <summary>
    /// Unlike the params Invoke, this override keeps the caller's target and binding options.
    /// </summary>
    public override object Invoke(
        object obj, BindingFlags invokeAttr, Binder binder,
        object[] parameters, CultureInfo culture) => baseMethod.Invoke(obj, invokeAttr, binder, parameters, culture);

    public override MethodAttributes Attributes => baseMethod.Attributes;

    public override RuntimeMethodHandle MethodHandle => baseMethod.MethodHandle;
    public override MethodInfo GetBaseDefinition() => baseMethod.GetBaseDefinition();

    public override ICustomAttributeProvider ReturnTypeCustomAttributes => baseMethod.ReturnTypeCustomAttributes;
    public override Type ReturnType => baseMethod.ReturnType;

}
