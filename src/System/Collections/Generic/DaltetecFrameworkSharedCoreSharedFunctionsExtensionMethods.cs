/*
 * Adds two dictionary helpers: one inserts or replaces a value by key, the other returns the value
 * for a key after first storing a new default-constructed value if the key is missing.
 */
namespace System.Collections.Generic
{
    using System.CodeDom;
    using System.Collections.Concurrent;
    using System.Collections.Generic;


    public static class DaltetecFrameworkSharedCoreSharedFunctionsExtensionMethods
    {
        public static bool AddOrUpdate<TKey, TVal>(this IDictionary<TKey, TVal> dict, TKey key, TVal val)
        {
            bool keyFound = dict.ContainsKey(key);
            if (keyFound)
            {
                dict[key] = val;
            }
            else
            {
                dict.Add(key, val);
            }
            // True means an existing entry was overwritten; false means the key was newly added.
            return keyFound;
        }
        public static TVal GetOrCreate<TKey, TVal>(this IDictionary<TKey, TVal> dict, TKey key) where TVal : new()
        {
            if (!dict.ContainsKey(key))
                dict[key] = new TVal();

            return dict[key];
        }
    }
}
