/*
 * Wraps a MethodInfo so it can stand wherever a MethodInfo is expected, forwarding every
 * overridden member, including the full Invoke overload, to the wrapped Base. Invoke<T> adds a
 * typed call that casts the return value and throws InvalidCastException when the result has
 * another type.
 */
using System.Globalization;
using System.Reflection;

namespace Solteto.Backend.Reflections;

public class Method : MethodInfo
{
    public Method(MethodInfo method) => Base = method;
    
    public MethodInfo Base { get; }
    
    /// <summary>
    /// args are passed on unchanged, so their count and types must fit the wrapped method's
    /// parameters.
    /// </summary>
    public T? Invoke<T>(object? source, params object?[]? args) 
        => (T?)Base.Invoke(source, args);
    
    public override object[] GetCustomAttributes(bool inherit) 
        => Base.GetCustomAttributes(inherit);

    public override object[] GetCustomAttributes(Type attributeType, bool inherit) 
        => Base.GetCustomAttributes(attributeType, inherit);

    public override bool IsDefined(Type attributeType, bool inherit) 
        => Base.IsDefined(attributeType, inherit);
    
    public override Type? DeclaringType => Base.DeclaringType;
    public override string Name => Base.Name;
    public override Type? ReflectedType => Base.ReflectedType;
    public override MethodImplAttributes GetMethodImplementationFlags() 
        => Base.GetMethodImplementationFlags();

    public override ParameterInfo[] GetParameters() 
        => Base.GetParameters();

    public override object? Invoke(object? obj, BindingFlags invokeAttr, Binder? binder, object?[]? parameters,
        CultureInfo? culture) => Base.Invoke(obj, invokeAttr, binder, parameters, culture);

    public override MethodAttributes Attributes => Base.Attributes;
    public override RuntimeMethodHandle MethodHandle => Base.MethodHandle;
    public override MethodInfo GetBaseDefinition() 
        => Base.GetBaseDefinition();

    public override ICustomAttributeProvider ReturnTypeCustomAttributes => Base.ReturnTypeCustomAttributes;
    public override Type ReturnType => Base.ReturnType;
}
