/*
 * Maps a reflection member's access level to Visibility flags. Private maps to Private, and public
 * maps to Public. Any other level is Private combined with Protected for family forms and with
 * Internal for assembly forms. For example, protected internal (IsFamilyOrAssembly) gives
 * Private|Protected|Internal.
 */
using System.Reflection;

using Solteto.Backend.Reflections;

namespace Solteto.Backend.Util;

public static class MemberExtensions
{
    public static Visibility Visibility(this FieldInfo fieldInfo)
        => fieldInfo.IsPrivate ? Reflections.Visibility.Private : 
            fieldInfo.IsPublic ? Reflections.Visibility.Public : 
            Reflections.Visibility.Private |
            (fieldInfo.IsFamily || fieldInfo.IsFamilyOrAssembly || fieldInfo.IsFamilyAndAssembly ? Reflections.Visibility.Protected : Reflections.Visibility.Private) |
            (fieldInfo.IsAssembly || fieldInfo.IsFamilyOrAssembly || fieldInfo.IsFamilyAndAssembly ? Reflections.Visibility.Internal : Reflections.Visibility.Private);
    
    public static Visibility Visibility(this MethodInfo methodInfo)
        => methodInfo.IsPrivate ? Reflections.Visibility.Private : 
            methodInfo.IsPublic ? Reflections.Visibility.Public : 
            Reflections.Visibility.Private |
            (methodInfo.IsFamily || methodInfo.IsFamilyOrAssembly || methodInfo.IsFamilyAndAssembly ? Reflections.Visibility.Protected : Reflections.Visibility.Private) |
            (methodInfo.IsAssembly || methodInfo.IsFamilyOrAssembly || methodInfo.IsFamilyAndAssembly ? Reflections.Visibility.Internal : Reflections.Visibility.Private);
    
    /// <summary>
    /// A property without a getter makes this throw NullReferenceException when Visibility reads
    /// IsPrivate.
    /// </summary>
    public static Visibility GetterVisibility(this PropertyInfo propertyInfo)
        => propertyInfo.GetMethod!.Visibility();
    
    /// <summary>
    /// A property without a setter makes this throw NullReferenceException in the same way.
    /// </summary>
    public static Visibility SetterVisibility(this PropertyInfo propertyInfo)
        => propertyInfo.SetMethod!.Visibility();
    
}
