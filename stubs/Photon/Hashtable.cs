// Stand-in for Photon's ExitGames.Client.Photon.Hashtable (PUN classic): a dictionary whose
// indexer gives null for a missing key, as room properties are read.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }
    }
}
