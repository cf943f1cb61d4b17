/*
 * Maps a type to its replacement. The static constructor scans every type marked
 * NeedsMixinAttribute and records one inheritor for it in both directions. Mixin falls back to the
 * source type itself, and GetMixin throws KeyNotFoundException when no mapping exists.
 */
using System.Reflection;
using Solteto.Backend.Attributes;
using Solteto.Backend.Reflections;

namespace Solteto.Backend.Util;

public static class Mixins
{
    private static readonly Dictionary<Type, Type> MixinsDict;
    private static readonly Dictionary<Type, Type> MixinReverse;
    static Mixins()
    {
        MixinsDict = new Dictionary<Type, Type>();
        MixinReverse = new Dictionary<Type, Type>();
        
        foreach (Type mixinRequest in Classes.GetTypesWithAttribute<NeedsMixinAttribute>())
        {
            // Find all implementors & just use its type an replace the mixin request
            // We cache it, its all fine without order
            
            List<Type> all = Classes.FindAllInheriting(mixinRequest).ToList();
            // An inheritor whose MixinAttribute names this request wins. Otherwise the first
            // direct subclass is used, and if none is found the request stays unmapped.
            Type mixin = all.FirstOrDefault(candidate => candidate.GetCustomAttribute<MixinAttribute>()?.Replacing == mixinRequest) ?? all.FirstOrDefault(candidate => candidate.BaseType == mixinRequest);
            if (mixin != null)
            {
                SetMixin(mixinRequest, mixin);
            }
        }
    }

    public static bool TryGetSource(Type mixin, out Type source)
        => MixinReverse.TryGetValue(mixin, out source);

    /// <summary>
    /// A later call for the same source overwrites the forward entry, but the previous mixin's
    /// reverse entry remains.
    /// </summary>
    public static void SetMixin(Type source, Type mixin)
    {
        MixinsDict[source] = mixin;
        MixinReverse[mixin] = source;
    }
        

    public static Type Mixin(this Type source)
        => MixinsDict.GetValueOrDefault(source, source);
    
    internal static Type GetMixin(Type source)
        => MixinsDict[source];
    
}
