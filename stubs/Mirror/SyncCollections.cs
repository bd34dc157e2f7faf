// Stand-in for the Mirror networking library (see README.md): lists and dictionaries kept the same
// on server and clients. Here there is one copy, so a change is seen everywhere at once; the
// Callback reports each change.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    /// <summary>
    /// Unlike Mirror's SyncObject, this one has no members to serialize or deserialize its contents
    /// or changes, so a collection is never written to or read from a network message.
    /// </summary>
    public abstract class SyncObject
    {
        /// <summary>Set by the owning component: marks it dirty.</summary>
        public Action OnDirty;

        /// <summary>Set by the owning component: whether this side may change the collection.</summary>
        public Func<bool> IsWritable = () => true;

        public abstract void ClearChanges();
        public abstract void Reset();
    }

    public class SyncList<T> : SyncObject, IList<T>, IReadOnlyList<T>
    {
        public enum Operation : byte { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVEAT, OP_SET }

        /// <summary>Raised after each change: operation, index, old item, new item.</summary>
        public Action<Operation, int, T, T> Callback;

        readonly List<T> objects;
        readonly IEqualityComparer<T> comparer;

        public SyncList() : this(EqualityComparer<T>.Default) { }

        public SyncList(IEqualityComparer<T> comparer)
        {
            this.comparer = comparer ?? EqualityComparer<T>.Default;
            objects = new List<T>();
        }

        public SyncList(IList<T> objects)
        {
            comparer = EqualityComparer<T>.Default;
            this.objects = new List<T>(objects);
        }

        public int Count => objects.Count;
        public bool IsReadOnly => !IsWritable();

        void Changed(Operation op, int index, T oldItem, T newItem)
        {
            if (IsReadOnly) throw new InvalidOperationException("Synclists can only be modified by the owner.");
            OnDirty?.Invoke();
            Callback?.Invoke(op, index, oldItem, newItem);
        }

        public T this[int i]
        {
            get => objects[i];
            set
            {
                T old = objects[i];
                if (comparer.Equals(old, value)) return;
                objects[i] = value;
                Changed(Operation.OP_SET, i, old, value);
            }
        }

        public void Add(T item)
        {
            objects.Add(item);
            Changed(Operation.OP_ADD, objects.Count - 1, default, item);
        }

        public void AddRange(IEnumerable<T> range)
        {
            foreach (T item in range) Add(item);
        }

        public void Insert(int index, T item)
        {
            objects.Insert(index, item);
            Changed(Operation.OP_INSERT, index, default, item);
        }

        public void Clear()
        {
            objects.Clear();
            Changed(Operation.OP_CLEAR, 0, default, default);
        }

        public bool Contains(T item) => IndexOf(item) >= 0;

        public int IndexOf(T item)
        {
            for (int i = 0; i < objects.Count; i++)
                if (comparer.Equals(item, objects[i])) return i;
            return -1;
        }

        public int FindIndex(Predicate<T> match) => objects.FindIndex(match);
        public T Find(Predicate<T> match) => objects.Find(match);
        public List<T> FindAll(Predicate<T> match) => objects.FindAll(match);

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T old = objects[index];
            objects.RemoveAt(index);
            Changed(Operation.OP_REMOVEAT, index, old, default);
        }

        public void CopyTo(T[] array, int index) => objects.CopyTo(array, index);

        public List<T>.Enumerator GetEnumerator() => objects.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => objects.GetEnumerator();

        /// <summary>
        /// No change is recorded anywhere in this stub, so there is nothing to clear. Mirror
        /// empties its list of pending changes here.
        /// </summary>
        public override void ClearChanges() { }

        public override void Reset() => objects.Clear();
    }

    public class SyncDictionary<TKey, TValue> : SyncObject, IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>
    {
        public enum Operation : byte { OP_ADD, OP_CLEAR, OP_REMOVE, OP_SET }

        /// <summary>Raised after each change: operation, key, the item (old one for remove).</summary>
        public Action<Operation, TKey, TValue> Callback;

        readonly Dictionary<TKey, TValue> objects;

        public SyncDictionary() { objects = new Dictionary<TKey, TValue>(); }
        public SyncDictionary(IEqualityComparer<TKey> comparer) { objects = new Dictionary<TKey, TValue>(comparer); }

        public int Count => objects.Count;
        public bool IsReadOnly => !IsWritable();
        public ICollection<TKey> Keys => objects.Keys;
        public ICollection<TValue> Values => objects.Values;
        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => objects.Keys;
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => objects.Values;

        void Changed(Operation op, TKey key, TValue item)
        {
            if (IsReadOnly) throw new InvalidOperationException("SyncDictionaries can only be modified by the owner.");
            OnDirty?.Invoke();
            Callback?.Invoke(op, key, item);
        }

        public TValue this[TKey key]
        {
            get => objects[key];
            set
            {
                bool had = objects.ContainsKey(key);
                objects[key] = value;
                Changed(had ? Operation.OP_SET : Operation.OP_ADD, key, value);
            }
        }

        public void Add(TKey key, TValue value)
        {
            objects.Add(key, value);
            Changed(Operation.OP_ADD, key, value);
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public bool Remove(TKey key)
        {
            if (!objects.TryGetValue(key, out TValue old)) return false;
            objects.Remove(key);
            Changed(Operation.OP_REMOVE, key, old);
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item) =>
            objects.TryGetValue(item.Key, out TValue v) && EqualityComparer<TValue>.Default.Equals(v, item.Value) && Remove(item.Key);

        public void Clear()
        {
            objects.Clear();
            Changed(Operation.OP_CLEAR, default, default);
        }

        public bool ContainsKey(TKey key) => objects.ContainsKey(key);
        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)objects).Contains(item);
        public bool TryGetValue(TKey key, out TValue value) => objects.TryGetValue(key, out value);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int index) => ((ICollection<KeyValuePair<TKey, TValue>>)objects).CopyTo(array, index);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => objects.GetEnumerator();

        /// <summary>
        /// Mirror clears the recorded changes here. This stub records none, so the body is empty.
        /// </summary>
        public override void ClearChanges() { }

        public override void Reset() => objects.Clear();
    }
}
