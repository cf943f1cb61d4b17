/*
 * Reads, writes and looks up fields and properties by name, wrapping each hit as a FieldMemberInfo
 * or PropertyMemberInfo so both kinds share DataMemberInfo. The Read overloads that take a Type
 * pass null as the instance and therefore read static members, while those taking an object use it
 * as the instance. FindAll and FindAllWith walk base types as far as the depth argument allows.
 */
using System.Reflection;

namespace Solteto.Backend.Reflections;

public static class DataMembers
{
    /// <summary>
    /// A depth of -1 never reaches 0 as it is decremented, so the walk continues until a type has
    /// no base type.
    /// </summary>
    public const int IgnoreDepth = -1;
    public const BindingFlags DefaultFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

    public static T Read<T>(Type type, string name, DataMemberType dataMemberType = DataMemberType.None)
        => Read<T>(Find(type, name, dataMemberType));

    public static T Read<T>(DataMemberInfo dataMember)
        => (T?)dataMember.GetValue(null)!;
    
    /// <summary>
    /// When no member has that name, Find returns null and reading through it throws
    /// NullReferenceException.
    /// </summary>
    public static T Read<T>(object? obj, string name, DataMemberType dataMemberType = DataMemberType.None)
        => Read<T>(obj, Find(obj, name, dataMemberType));

    public static T Read<T>(object? obj, DataMemberInfo member)
        => (T?)member.GetValue(obj)!;

    public static T? ReadNullable<T>(object? obj, string name) 
        => (T?)Find(obj, name)!.GetValue(obj);

    public static void Write(object? obj, string name, object? value)
        => Find(obj, name)!.SetValue(obj, value);
    
    public static DataMemberInfo? Find(object? obj, string name, DataMemberType dataMemberType = DataMemberType.None)
        => Find(obj!.GetType(), name, dataMemberType);
    
    public static DataMemberInfo? Find(Type type, string name, DataMemberType dataMemberType = DataMemberType.None)
    {
        switch (dataMemberType)
        {
            // With no kind given, a field is tried first, so a field and a property that share a
            // name resolve to the field.
            case DataMemberType.None:
                FieldInfo? field = type.GetField(name, DefaultFlags);
                if (field is not null)
                    return new FieldMemberInfo(field);
                
                PropertyInfo? property = type.GetProperty(name, DefaultFlags);
                return property is null ? null : new PropertyMemberInfo(property);
            case DataMemberType.Field:
                FieldInfo? f = type.GetField(name, DefaultFlags);
                return f is null ? null : new FieldMemberInfo(f);
            case DataMemberType.Property:
                PropertyInfo? p = type.GetProperty(name, DefaultFlags);
                return p is null ? null : new PropertyMemberInfo(p);
            default:
                throw new ArgumentOutOfRangeException(nameof(dataMemberType), dataMemberType, null);
        }
    }
    
    public static DataMemberInfo? Find<T>(string name)
        => Find(typeof(T), name);

    public static IEnumerable<DataMemberInfo> FindAll(object obj, int depth = 0)
        => FindAll(obj.GetType(), depth);
    
    public static IEnumerable<DataMemberInfo> FindAll<T>(int depth = 0)
        => FindAll(typeof(T), depth);

    /// <summary>
    /// Depth 0 returns only what the type's own query gives. That includes inherited non-private
    /// instance members and, through FlattenHierarchy, public and protected statics, but not
    /// private members of base types. Each further level queries one more base type. Repeats are
    /// removed by (Module, MetadataToken), which names the same member whichever type reported it,
    /// and the first, most derived entry is kept.
    /// </summary>
    public static IEnumerable<DataMemberInfo> FindAll(Type type, int depth = 0)
    {
        IEnumerable<DataMemberInfo> members = type.GetFields(DefaultFlags).Select<FieldInfo, DataMemberInfo>(f => new FieldMemberInfo(f))
            .Concat(type.GetProperties(DefaultFlags).Select(p => new PropertyMemberInfo(p)));
        
        if (depth == 0 || type.BaseType == null)
            return members;
        
        return members.Concat(FindAll(type.BaseType, depth - 1)).DistinctBy(m => (m.MemberInfo.Module, m.MemberInfo.MetadataToken));
    }

    public static IEnumerable<DataMemberInfo> FindAllWith<TA>(object obj, int depth = 0)
        where TA : Attribute
        => FindAllWith<TA>(obj.GetType(), depth);
    
    /// <summary>
    /// The attribute filter is applied on each level before the levels are joined and de-duplicated
    /// the same way as in FindAll.
    /// </summary>
    public static IEnumerable<DataMemberInfo> FindAllWith<TA>(Type type, int depth = 0)
        where TA : Attribute
    {
        IEnumerable<DataMemberInfo> members = type.GetFields(DefaultFlags).Select<FieldInfo, DataMemberInfo>(f => new FieldMemberInfo(f))
            .Concat(type.GetProperties(DefaultFlags).Select(p => new PropertyMemberInfo(p)))
            .Where(f => f.HasAttribute<TA>());
        
        if (depth == 0 || type.BaseType == null)
            return members;
        
        return members.Concat(FindAllWith<TA>(type.BaseType, depth - 1)).DistinctBy(m => (m.MemberInfo.Module, m.MemberInfo.MetadataToken));
    }
}
