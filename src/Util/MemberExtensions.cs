using System.Reflection;

using Solteto.Backend.Reflections;

namespace Solteto.Backend.Util;

public static class MemberExtensions
{
    public static Visibility Visibility(this FieldInfo fieldInfo)
        => fieldInfo.IsPrivate ? Reflections.Visibility.Private : 
            fieldInfo.IsPublic ? Reflections.Visibility.Public : 
            Reflections.Visibility.Private |
            (fieldInfo.IsFamily ? Reflections.Visibility.Protected : Reflections.Visibility.Private) |
            (fieldInfo.IsAssembly ? Reflections.Visibility.Internal : Reflections.Visibility.Private);
    
    public static Visibility Visibility(this MethodInfo methodInfo)
        => methodInfo.IsPrivate ? Reflections.Visibility.Private : 
            methodInfo.IsPublic ? Reflections.Visibility.Public : 
            Reflections.Visibility.Private |
            (methodInfo.IsFamily ? Reflections.Visibility.Protected : Reflections.Visibility.Private) |
            (methodInfo.IsAssembly ? Reflections.Visibility.Internal : Reflections.Visibility.Private);
    
    public static Visibility GetterVisibility(this PropertyInfo propertyInfo)
        => propertyInfo.GetMethod!.Visibility();
    
    public static Visibility SetterVisibility(this PropertyInfo propertyInfo)
        => propertyInfo.SetMethod!.Visibility();
    
}
