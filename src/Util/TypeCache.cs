/*
 * Caches the result of each type-name lookup, so repeated names skip Classes.GetType until Clear
 * empties the cache.
 */
using Solteto.Backend.Reflections;

namespace Solteto.Backend.Util;

public static class TypeCache
{
    private static readonly Dictionary<string, Type> TypeLookups = new();

    public static Type Get(string typeName)
    {
        if (TypeLookups.TryGetValue(typeName, out Type type))
            return type;

        type = Classes.GetType(typeName);
        
        TypeLookups[typeName] = type;

        return type;
    }
    
    public static void Clear()
        => TypeLookups.Clear();
}
