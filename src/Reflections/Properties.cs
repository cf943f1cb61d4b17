/*
 * Reads, writes and finds properties by name or by PropertyInfo, through reflection over public
 * and non-public, static and instance members. Name-based calls resolve the property on the
 * object's runtime type with Find, then read or write through it. FindAll and FindAllWith can also
 * climb base classes to a chosen depth, merging the results without duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Solteto.Backend.Reflections;

public static class Properties
{
    public const BindingFlags DefaultFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    // Read Value

    public static T Read<T>(object obj, PropertyInfo property)
    {
        // A null value cast to a non-nullable value type T throws NullReferenceException;
        // reference and Nullable types receive null.
        return (T)property.GetValue(obj);
    }

    public static T Read<T>(PropertyInfo property)
    {
        // A null instance reads a static property.
        return Read<T>(null, property);
    }

    public static T ReadNullable<T>(object obj, PropertyInfo property)
    {
        return (T)property.GetValue(obj);
    }

    public static T ReadNullable<T>(PropertyInfo property)
    {
        return ReadNullable<T>(null, property);
    }

    public static T Read<T>(object obj, string propertyName)
    {
        // Find returns null for an unknown name, and reading through that null PropertyInfo then
        // throws NullReferenceException.
        return Read<T>(obj, Find(obj, propertyName));
    }

    public static T ReadNullable<T>(object obj, string propertyName)
    {
        return ReadNullable<T>(obj, Find(obj, propertyName));
    }

    // Write Value

    public static void Write(object obj, string propertyName, object value)
    {
        Find(obj, propertyName).SetValue(obj, value);
    }

    /**
     * Find
     */

    public static PropertyInfo Find(object obj, string propertyName)
    {
        return Find(obj.GetType(), propertyName);
    }

    public static PropertyInfo Find(Type type, string propertyName)
    {
        // GetProperty returns null when nothing matches and throws AmbiguousMatchException when
        // several properties share the name.
        return type.GetProperty(propertyName, DefaultFlags);
    }

    public static PropertyInfo Find<T>(string propertyName)
    {
        return Find(typeof(T), propertyName);
    }

    public static IEnumerable<PropertyInfo> FindAll(object obj, int depth = 0)
    {
        return FindAll(obj.GetType(), depth);
    }

    public static IEnumerable<PropertyInfo> FindAll<T>(int depth = 0)
    {
        return FindAll(typeof(T), depth);
    }

    public static IEnumerable<PropertyInfo> FindAll(Type type, int depth = 0)
    {
        var props = type.GetProperties(DefaultFlags);
        // Depth counts the base classes to add: 1 adds the direct base's own properties, including
        // private ones a derived-type query does not return. A negative depth never reaches 0, so
        // the walk runs until BaseType is null. Inherited public properties repeat across levels
        // with the same module and metadata token, and DistinctBy keeps the first, most-derived
        // copy.
        return depth == 0 || type.BaseType == null
            ? props
            : props.Concat(FindAll(type.BaseType, depth - 1)).DistinctBy(p => (p.Module, p.MetadataToken));
    }

    public static IEnumerable<PropertyInfo> FindAllWith<TA>(object obj, int depth = 0) where TA : System.Attribute
    {
        return FindAllWith<TA>(obj.GetType(), depth);
    }

    public static IEnumerable<PropertyInfo> FindAllWith<TA>(Type type, int depth = 0)
        where TA : System.Attribute
    {
        // The attribute filter runs separately at each level, so attributed private base
        // properties appear only when depth reaches their class.
        var props = type.GetProperties(DefaultFlags).Where(p => p.GetCustomAttribute<TA>() != null);
        return depth == 0 || type.BaseType == null
            ? props
            : props.Concat(FindAllWith<TA>(type.BaseType, depth - 1)).DistinctBy(p => (p.Module, p.MetadataToken));
    }
}
