/*
 * A dictionary of reference-type values whose indexer gives null for a missing key instead of
 * throwing, so callers test a lookup against null. Archive keeps its type map and type cache in
 * it.
 */
using System;
using System.Collections.Generic;

namespace renriTra.Collections
{
    public class ReferenceHash<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>
        where TValue : class
    {
        public new TValue this[TKey key]
        {
            get
            {
                TValue value;
                TryGetValue(key, out value);
                return value;
            }
            set { base[key] = value; }
        }
    }
}
