/*
 * Creates instances through Activator.CreateInstance with a custom binder that picks, among the
 * constructors the runtime offers, the one with the fewest parameters. It also looks up
 * ConstructorInfo objects by parameter count. ConstructImplementation combines this with
 * Classes.FindAllInheriting to build the first concrete type assignable to a requested type, and
 * each type passes through Mixins.Mixin before its constructors are read.
 */
using System.Reflection;
using Solteto.Backend.Util;

namespace Solteto.Backend.Reflections;

public static class Constructors
{
    public const BindingFlags DefaultFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static T Construct<T>()
        => Construct<T>(null);
    
    public static T Construct<T>(params object[]? args)
        => (T)Construct(typeof(T), args)!;

    /// <summary>
    /// DefaultFlags includes NonPublic, so non-public instance constructors can be used, and the
    /// choice among them goes through BasicBinder.
    /// </summary>
    public static object? Construct(Type type, params object[]? args)
        => Activator.CreateInstance(type.Mixin(), DefaultFlags, BasicBinder.Instance, args, null);
    
    public static object? Construct(Type type)
        => Construct(type, []);

    /// <summary>
    /// ExcludeAbstract is always added, so interfaces and abstract types are skipped. With flags of
    /// None, system assemblies are left out and T itself is excluded. First throws
    /// InvalidOperationException when no candidate exists, and when there are several, the first in
    /// GetTypes order is built.
    /// </summary>
    public static T? ConstructImplementation<T>(InheritFlags flags)
        => (T?)Construct(Classes.FindAllInheriting(typeof(T).Mixin(), InheritFlags.ExcludeAbstract | flags).First());
    
    public static T? ConstructImplementation<T>(object[]? args = null, InheritFlags flags = InheritFlags.None)
        => (T?)Construct(Classes.FindAllInheriting(typeof(T).Mixin(), InheritFlags.ExcludeAbstract | flags).First(), args);

    public static object? ConstructImplementation(Type type, InheritFlags flags)
        => Construct(Classes.FindAllInheriting(type.Mixin(), InheritFlags.ExcludeAbstract | flags).First());

    public static object? ConstructImplementation(Type type, object[]? args = null, InheritFlags flags = InheritFlags.None)
        => Construct(Classes.FindAllInheriting(type.Mixin(), InheritFlags.ExcludeAbstract | flags).First(), args);
    
    public static ConstructorInfo? Find(Type type, int paramCount = 0, BindingFlags flags = DefaultFlags)
        => type.Mixin().GetConstructors(flags).FirstOrDefault(c => c.GetParameters().Length == paramCount);
    
    public static ConstructorInfo? Find<T>(int paramCount = 0, BindingFlags flags = DefaultFlags)
        => Find(typeof(T), paramCount, flags);

    /// <summary>
    /// Falls back in three steps. For targetParamCount 2 and constructors listed with 0, 3 and 1
    /// parameters, nothing matches exactly, so the 3-parameter one is returned as the first listed
    /// with more than 2. With only 0 and 1 available it returns the first listed, and with none it
    /// returns null.
    /// </summary>
    public static ConstructorInfo? FindFuzzy(Type type, int targetParamCount = 0, BindingFlags flags = DefaultFlags)
    {
        ConstructorInfo[] constructors = FindAll(type, flags);
        return constructors.FirstOrDefault(c => c.GetParameters().Length == targetParamCount) ?? constructors.FirstOrDefault(c => c.GetParameters().Length > targetParamCount) ?? constructors.FirstOrDefault();
    }
    
    public static ConstructorInfo? FindFuzzy<T>(int targetParamCount = 0, BindingFlags flags = DefaultFlags)
        => FindFuzzy(typeof(T), targetParamCount, flags);
    

    public static ConstructorInfo[] FindAll(Type type, BindingFlags flags = DefaultFlags)
        => type.Mixin().GetConstructors(flags);
    
    public static ConstructorInfo[] FindAll<T>(BindingFlags flags = DefaultFlags)
        => FindAll(typeof(T), flags);
    
    /// <summary>
    /// Both selection methods order the candidates by parameter count and take the first; OrderBy
    /// is stable, so ties keep the order of match, and an empty match makes First throw. The other
    /// binder operations throw NotSupportedException.
    /// </summary>
    private class BasicBinder : Binder
    {
        public static readonly BasicBinder Instance = new();
        
        public override MethodBase SelectMethod(BindingFlags bindingAttr, MethodBase[] match, Type[] types, ParameterModifier[]? modifiers) 
            => match.OrderBy(m => m.GetParameters().Length).First();

        public override FieldInfo BindToField(BindingFlags bindingAttr, FieldInfo[] match, object value, System.Globalization.CultureInfo? culture) 
            => throw new NotSupportedException();

        public override MethodBase BindToMethod(BindingFlags bindingAttr, MethodBase[] match, ref object?[]? args,
            ParameterModifier[]? modifiers, System.Globalization.CultureInfo? culture, string[]? names, out object? state)
        {
            // No reordering state is produced, so args stay as passed.
            state = null;
            return match.OrderBy(m => m.GetParameters().Length).First();
        }

        public override object ChangeType(object value, Type type, System.Globalization.CultureInfo? culture) 
            => throw new NotSupportedException();

        public override void ReorderArgumentArray(ref object?[]? args, object state) 
            => throw new NotSupportedException();

        public override PropertyInfo? SelectProperty(BindingFlags bindingAttr, PropertyInfo[] match, Type? returnType,
            Type[]? indexes, ParameterModifier[]? modifiers) 
            => throw new NotSupportedException();
    }
}
