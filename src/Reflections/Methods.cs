/*
 * Looks up and calls methods by name through reflection over public and non-public members. Find
 * resolves one overload and wraps it in Method, and FindStatic wraps that result again so it can
 * be invoked without a target. The Invoke overloads skip the lookup and let the runtime binder
 * choose an overload from the argument types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Solteto.Backend.Reflections;

public static class Methods
{
    /// <summary>
    /// DefaultFlags covers static and instance members; DefaultAllFlags, the default for FindAll,
    /// leaves statics out.
    /// </summary>
    public const BindingFlags DefaultFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    public const BindingFlags DefaultAllFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    public static Method Find(object obj, string name)
    {
        return Find(obj.GetType(), name);
    }

    public static Method Find<T>(string name)
    {
        return Find(typeof(T), name);
    }

    /// <summary>
    /// When no method has the name, MinBy yields null and MissingMethodException is thrown. Ties on
    /// parameter count go to whichever method GetMethods returns first.
    /// </summary>
    public static Method Find(Type type, string name)
    {
        // Of overloads, the one with the fewest parameters.
        return new Method(type.GetMethods(DefaultFlags)
            .Where(m => m.Name == name).MinBy(m => m.GetParameters().Length) ?? throw new MissingMethodException(type.FullName, name));
    }

    public static IEnumerable<Method> FindAll(Type type, string name = null,
        BindingFlags flags = DefaultAllFlags)
    {
        // A null name returns every method the flags select, including each overload separately.
        return type.GetMethods(flags).Where(n => name == null || n.Name == name).Select(n => new Method(n));
    }

    public static StaticMethod FindStatic(Type type, string name)
    {
        return new StaticMethod(Find(type, name));
    }

    public static object Invoke(Type type, string name, params object[] args)
    {
        // A null target means only static methods can be reached. The binder picks among overloads
        // by the runtime types of args.
        return type.InvokeMember(name, DefaultFlags | BindingFlags.InvokeMethod, null, null, args);
    }

    public static object Invoke(object instance, string name, params object[] args)
    {
        return instance.GetType().InvokeMember(name, DefaultFlags | BindingFlags.InvokeMethod, null, instance, args);
    }
}
