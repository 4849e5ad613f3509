// Stand-in for RoR2BepInExPack.Utilities.FixedConditionalWeakTable: a weak table keyed by object
// identity, on the runtime's ConditionalWeakTable.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RoR2BepInExPack.Utilities
{
    public class FixedConditionalWeakTable<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>> where TKey : class where TValue : class
    {
        private readonly ConditionalWeakTable<TKey, TValue> table = new ConditionalWeakTable<TKey, TValue>();

        public TValue this[TKey key]
        {
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException();
            set => table.AddOrUpdate(key, value);
        }

        public bool TryGetValue(TKey key, out TValue value) => table.TryGetValue(key, out value);
        public void Add(TKey key, TValue value) => table.Add(key, value);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => ((IEnumerable<KeyValuePair<TKey, TValue>>)table).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
