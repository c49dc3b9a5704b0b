// Replacement for the FishNet networking library, host mode: synchronised variables and lists. The
// server's copy is the client's, so a change is only reported, first for the server side
// (asServer true), then for the client side. Written for this project from its calls.
using System.Collections;
using System.Collections.Generic;

namespace FishNet.Object.Synchronizing
{
    public enum WritePermission { ServerOnly }

    public struct SyncTypeSettings
    {
        public WritePermission WritePermissions;
    }

    public class SyncVar<T>
    {
        public delegate void OnChanged(T prev, T next, bool asServer);
        public event OnChanged OnChange;
        T value;

        public SyncVar() { }
        /// <summary>
        /// Both constructors that take settings ignore them, so WritePermissions has no effect
        /// here; in FishNet the settings do apply, and ServerOnly keeps a client from setting the
        /// value.
        /// </summary>
        public SyncVar(SyncTypeSettings settings) { }
        public SyncVar(T initialValue, SyncTypeSettings settings = default) => value = initialValue;

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                var prev = this.value;
                this.value = value;
                OnChange?.Invoke(prev, value, true);
                OnChange?.Invoke(prev, value, false);
            }
        }
    }

    public enum SyncListOperation { Add, Set, RemoveAt }

    public class SyncList<T> : IReadOnlyList<T>
    {
        public delegate void SyncListChanged(SyncListOperation op, int index, T oldItem, T newItem, bool asServer);
        public event SyncListChanged OnChange;
        readonly List<T> items = new();

        void Changed(SyncListOperation op, int index, T oldItem, T newItem)
        {
            OnChange?.Invoke(op, index, oldItem, newItem, true);
            OnChange?.Invoke(op, index, oldItem, newItem, false);
        }

        public int Count => items.Count;

        /// <summary>Setting an equal item reports nothing; Dirty resends one changed in place.</summary>
        public T this[int index]
        {
            get => items[index];
            set
            {
                var old = items[index];
                if (EqualityComparer<T>.Default.Equals(old, value)) return;
                items[index] = value;
                Changed(SyncListOperation.Set, index, old, value);
            }
        }

        public void Add(T item)
        {
            items.Add(item);
            Changed(SyncListOperation.Add, items.Count - 1, default, item);
        }

        public void RemoveAt(int index)
        {
            var old = items[index];
            items.RemoveAt(index);
            Changed(SyncListOperation.RemoveAt, index, old, default);
        }

        public void Dirty(int index) => Changed(SyncListOperation.Set, index, items[index], items[index]);
        public void Dirty(T item)
        {
            int index = items.IndexOf(item);
            if (index >= 0) Dirty(index);
        }

        public bool Contains(T item) => items.Contains(item);
        public int IndexOf(T item) => items.IndexOf(item);
        public List<T>.Enumerator GetEnumerator() => items.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
