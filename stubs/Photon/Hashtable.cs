// Stand-in for ExitGames.Client.Photon (the Photon client library): the Hashtable used for custom
// properties and the DebugLevel of the peer's log output.
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// A dictionary of object to object. The indexer returns null for a missing key, and foreach yields
    /// System.Collections.DictionaryEntry, as the Photon Hashtable does.
    /// </summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable()
        {
        }

        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }

        public new DictionaryEntryEnumerator GetEnumerator() => new DictionaryEntryEnumerator(base.GetEnumerator());
    }

    /// <summary>Enumerates a Hashtable as DictionaryEntry values.</summary>
    public struct DictionaryEntryEnumerator : IEnumerator<DictionaryEntry>
    {
        private Dictionary<object, object>.Enumerator inner;

        internal DictionaryEntryEnumerator(Dictionary<object, object>.Enumerator inner)
        {
            this.inner = inner;
        }

        public DictionaryEntry Current => new DictionaryEntry(inner.Current.Key, inner.Current.Value);

        object IEnumerator.Current => Current;

        public bool MoveNext() => inner.MoveNext();

        public void Reset() => ((IEnumerator)inner).Reset();

        public void Dispose() => inner.Dispose();
    }

    public enum DebugLevel : byte
    {
        OFF = 0,
        ERROR = 1,
        WARNING = 2,
        INFO = 3,
        ALL = 5
    }
}
