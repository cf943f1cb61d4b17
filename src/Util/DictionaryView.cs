using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Solteto.Backend.Util;

public class DictionaryView<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
{
    private readonly Dictionary<TKey, TValue>[] bd;

    public DictionaryView(params Dictionary<TKey, TValue>[] dictionaries)
    {
        bd = dictionaries;
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        => bd.SelectMany(d => d).GetEnumerator();
    

    IEnumerator IEnumerable.GetEnumerator()
        => GetEnumerator();

    public int Count
        => Keys.Distinct().Count();

    public bool ContainsKey(TKey key)
        => bd.Any(d => d.ContainsKey(key));

    public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value)
    {
        value = default;
        foreach (Dictionary<TKey, TValue> dictionary in bd)
        {
            if (dictionary.TryGetValue(key, out value))
                return true;
        }
        return false;
    }

    public TValue this[TKey key]
    {
        get => TryGetValue(key, out TValue? val) ? val : default;
    }

    public IEnumerable<TKey> Keys
        => bd.SelectMany(d => d.Keys);


    public IEnumerable<TValue> Values
        => bd.SelectMany(d => d.Values);

}
