using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Solteto.Backend.Reflections;

public static class Methods
{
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

    public static Method Find(Type type, string name)
    {
        return new Method(type.GetMethod(name,
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static));
    }

    public static IEnumerable<Method> FindAll(Type type, string name = null,
        BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
    {
        return type.GetMethods(flags).Where(n => name == null || n.Name == name).Select(n => new Method(n));
    }

    public static StaticMethod FindStatic(Type type, string name)
    {
        return new StaticMethod(Find(type, name));
    }

    public static object Invoke(Type type, string name, params object[] args)
    {
        return Find(type, name).Invoke(null, args);
    }

    public static object Invoke(object instance, string name, params object[] args)
    {
        return Find(instance, name).Invoke(instance, args);
    }
}
