/*
 * Provides the field-only counterpart of DataMembers and returns raw FieldInfo objects. Lookups by
 * name use the same binding flags, reads given a Type act on static fields, and FindAll and
 * FindAllWith walk base types by depth.
 */
using System.Reflection;

namespace Solteto.Backend.Reflections;

public static class Fields
{
    /// <summary>
    /// Passed as depth, -1 keeps decrementing past 0, so the walk runs to the root of the
    /// hierarchy.
    /// </summary>
    public const int IgnoreDepth = -1;
    public const BindingFlags DefaultFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

    public static T Read<T>(Type type, string fieldName)
        => Read<T>(Find(type, fieldName));

    // Get a box of the given static field's value
    public static T Read<T>(FieldInfo field)
        => (T?)field.GetValue(null)!;
    
    /// <summary>
    /// A missing field makes Find return null, and GetValue on it then throws
    /// NullReferenceException.
    /// </summary>
    public static T Read<T>(object? obj, string fieldName)
        => Read<T>(obj, Find(obj, fieldName));

    // Get a box of the given field type defined in the given object
    public static T Read<T>(object? obj, FieldInfo field)
        => (T?)field.GetValue(obj)!;

    /// <summary>
    /// Get a nullable box of the given field type defined in the given object
    /// </summary>
    public static T? ReadNullable<T>(object? obj, string fieldName) 
        => (T?)Find(obj, fieldName)!.GetValue(obj);
    
    public static void Write(object? obj, string fieldName, object? value)
        => Find(obj, fieldName)!.SetValue(obj, value);
    
    public static FieldInfo? Find(object? obj, string fieldName)
        => Find(obj!.GetType(), fieldName);
    
    public static FieldInfo? Find(Type type, string fieldName)
        => type.GetField(fieldName, DefaultFlags);
    
    public static FieldInfo? Find<T>(string fieldName)
        => Find(typeof(T), fieldName);

    public static IEnumerable<FieldInfo> FindAll(object? obj, int depth = 0)
        => FindAll(obj.GetType(), depth);
    
    public static IEnumerable<FieldInfo> FindAll<T>(int depth = 0)
        => FindAll(typeof(T), depth);

    /// <summary>
    /// Each level adds one base type's fields, which reaches private base fields that the derived
    /// query omits. FieldHandle identifies a field whichever type reported it, so repeats from base
    /// queries collapse to their first, most derived occurrence.
    /// </summary>
    public static IEnumerable<FieldInfo> FindAll(Type type, int depth = 0)
    {
        // Get all fields in the current type
        IEnumerable<FieldInfo> fields = type.GetFields(DefaultFlags);
        
        if (depth == 0 || type.BaseType == null)
            return fields;
        
        return fields.Concat(FindAll(type.BaseType, depth - 1)).DistinctBy(f => f.FieldHandle);
    }

    public static IEnumerable<FieldInfo> FindAllWith<TA>(object? obj, int depth = 0)
        where TA : Attribute
        => FindAllWith<TA>(obj.GetType(), depth);
    
    /// <summary>
    /// Fields are filtered by the attribute on each level before the levels are joined.
    /// </summary>
    public static IEnumerable<FieldInfo> FindAllWith<TA>(Type type, int depth = 0)
        where TA : Attribute
    {
        IEnumerable<FieldInfo> fields = type.GetFields(DefaultFlags).Where(f => f.GetCustomAttribute<TA>() != null);

        if (depth == 0 || type.BaseType == null)
            return fields;
        
        return fields.Concat(FindAllWith<TA>(type.BaseType, depth - 1)).DistinctBy(f => f.FieldHandle);
    }
}
