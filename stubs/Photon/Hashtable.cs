// Stand-in for ExitGames.Client.Photon.Hashtable (Photon client library): the property table of rooms and players.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>A Dictionary of object to object whose indexer gives null for a missing key, as Photon's does.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }

        public new object this[object key]
        {
            get { return key != null && TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var kv in this) parts.Add(kv.Key + "=" + kv.Value);
            return "{" + string.Join(", ", parts) + "}";
        }
    }
}
