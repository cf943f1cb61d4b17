/*
 * Presents several dictionaries as one read-only dictionary, searched in the order given. Lookups
 * return the first dictionary holding the key. Enumeration, Keys and Values include duplicate
 * keys, while Count counts only distinct keys.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Solteto.Backend.Util;

public class DictionaryView<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
{
    private readonly Dictionary<TKey, TValue>[] dictionaries;

    public DictionaryView(params Dictionary<TKey, TValue>[] dictionaries)
    {
        // The array is kept, not copied, so later changes to these dictionaries show through the
        // view.
        this.dictionaries = dictionaries;
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        => dictionaries.SelectMany(d => d).GetEnumerator();
    

    IEnumerator IEnumerable.GetEnumerator()
        => GetEnumerator();

    /// <summary>
    /// Merging {a,b} with {b,c} gives Count 3, while enumerating yields 4 pairs.
    /// </summary>
    public int Count
        => Keys.Distinct().Count();

    public bool ContainsKey(TKey key)
        => dictionaries.Any(d => d.ContainsKey(key));

    public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value)
    {
        value = default;
        foreach (Dictionary<TKey, TValue> dictionary in dictionaries)
        {
            if (dictionary.TryGetValue(key, out value))
                return true;
        }
        return false;
    }

    public TValue this[TKey key]
    {
        // A missing key yields default instead of throwing KeyNotFoundException.
        get => TryGetValue(key, out TValue? val) ? val : default;
    }

    public IEnumerable<TKey> Keys
        => dictionaries.SelectMany(d => d.Keys);


    public IEnumerable<TValue> Values
        => dictionaries.SelectMany(d => d.Values);

}
