/*
 * Finds types by reflection in one assembly or in every assembly loaded into the current
 * AppDomain, passing each found type through Mixins.Mixin before returning it. GetTypes supplies
 * the sequence that the name lookups, the inheritance search and the attribute search all filter.
 * SystemAssemblyFilter supplies the assembly predicate, and name lookups throw
 * TypeNotFoundException instead of returning null.
 */
using System.Reflection;
using Solteto.Backend.Util;

namespace Solteto.Backend.Reflections;

public static class Classes
{
    public static IEnumerable<Type> GetTypes(Assembly assembly, Predicate<Assembly> assemblyFilter)
        => GetTypes(assembly, assemblyFilter, false);

    public static IEnumerable<Type> GetTypes(Predicate<Assembly> assemblyFilter)
        => GetTypes(null, assemblyFilter, false);
    
    /// <summary>
    /// With an assembly given, assemblyFilter is ignored and only that assembly's types (or
    /// exported types) are read, and Distinct drops repeats left after the Mixin mapping. Without
    /// one, the filtered assemblies are reversed and each is fed back into this method as the
    /// assembly, so the first branch reads it; a final Distinct removes types repeated across
    /// assemblies. Because of the reversal, callers that take the first match see the last assembly
    /// from GetAssemblies first.
    /// </summary>
    public static IEnumerable<Type> GetTypes(Assembly? assembly = null, Predicate<Assembly>? assemblyFilter = null, bool exportedOnly = false)
    {
        if (assembly is not null)
            return exportedOnly
                ? assembly.GetExportedTypes().Select(Mixins.Mixin).Distinct()
                : assembly.GetTypes().Select(Mixins.Mixin).Distinct();
        
        // Get all types from all assemblies, filter by assembly if provided, reverse the order, select the types from each assembly, get the distinct values
        return AppDomain.CurrentDomain.GetAssemblies().Where(a => assemblyFilter == null || assemblyFilter(a)).Reverse()
            .SelectMany(a => GetTypes(a, assemblyFilter, exportedOnly)).Distinct();
    }
    

    public static Type GetType(string name)
        => GetType(name, true);
    
    public static Type GetType(string name, bool includeSystem)
    {
        // A type matches on its own full name or, when TryGetSource yields a source type, on that
        // source's full name; the first match in GetTypes order wins.
        Type? type = GetTypes(SystemAssemblyFilter(includeSystem))
            .FirstOrDefault(t => t.FullName == name || Mixins.TryGetSource(t, out Type source) && source.FullName == name);
         
        if (type is null)
            throw new TypeNotFoundException($"Type \"{name}\" was not found");
        
        return type.Mixin();
    }
    
    /// <summary>
    /// Unlike the string-only overloads, this matches the simple Name rather than FullName, so
    /// "Foo" finds "A.Foo"; the first such type in the assembly's order is returned.
    /// </summary>
    public static Type GetType(string name, Assembly assembly)
        => (assembly.GetTypes().FirstOrDefault(t => t.Name == name) ?? 
            throw new TypeNotFoundException($"Type \"{name}\" was not found in assembly {assembly.GetName().Name}")).Mixin();

    public static IEnumerable<Type> FindAllInheriting<T>(InheritFlags flags)
        => FindAllInheriting(typeof(T), null, flags);

    public static IEnumerable<Type> FindAllInheriting(Type type, InheritFlags flags)
        => FindAllInheriting(type, null, flags);
    
    public static IEnumerable<Type> FindAllInheriting<T>(Assembly? assembly = null, 
        InheritFlags flags = InheritFlags.IncludeSystem | InheritFlags.IncludeBase)
        => FindAllInheriting(typeof(T), assembly, flags);

    /// <summary>
    /// IsAssignableTo admits the type itself, its subclasses and, for an interface, its
    /// implementers; the type itself is kept only with IncludeBase. ExcludeAbstract also drops
    /// interfaces, since reflection reports them as abstract.
    /// </summary>
    public static IEnumerable<Type> FindAllInheriting(Type type, Assembly? assembly = null, 
        InheritFlags flags = InheritFlags.IncludeSystem | InheritFlags.IncludeBase)
        => GetTypes(assembly, SystemAssemblyFilter(flags.HasFlag(InheritFlags.IncludeSystem)))
            .Where(t =>
            {
                if (!t.IsAssignableTo(type))
                    return false;
                
                if (flags.HasFlag(InheritFlags.ExcludeAbstract) && t.IsAbstract)
                    return false;

                return t != type || flags.HasFlag(InheritFlags.IncludeBase);
            });

    public static Type GetNestedType(Type parent, string name)
        => parent.GetNestedType(name, DataMembers.DefaultFlags) ?? throw new TypeNotFoundException($"Type \"{name}\" was not found in type {parent.FullName}");

    public static IEnumerable<Type> GetTypesWithAttribute<T>(Assembly? assembly = null, bool publicOnly = false ) 
        where T : Attribute
        => GetTypes(assembly, SystemAssemblyFilter(false), publicOnly).Where(a => a.GetCustomAttribute<T>() is not null);

    /// <summary>
    /// Returns null to include system assemblies, which GetTypes reads as no filtering. Otherwise
    /// any full name starting with "System" is excluded, and a null FullName gives null == false,
    /// which is false, so that assembly is excluded too.
    /// </summary>
    private static Predicate<Assembly>? SystemAssemblyFilter(bool includeSystem)
    {
        if (includeSystem) return null;
        return assembly => assembly.FullName?.StartsWith("System") == false;
    }
}
