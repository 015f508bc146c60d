// Stand-in for ExitGames.Client.Photon (Photon PUN 2): the property Hashtable, event data and send options.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }

        public new object this[object key]
        {
            get { return TryGetValue(key, out object v) ? v : null; }
            set { base[key] = value; }
        }

        internal Hashtable Copy()
        {
            var h = new Hashtable();
            foreach (var kv in this) h[kv.Key] = kv.Value;
            return h;
        }

        internal void Merge(Hashtable changes)
        {
            foreach (var kv in changes)
                if (kv.Value == null) Remove(kv.Key);
                else base[kv.Key] = kv.Value;
        }
    }

    public class EventData
    {
        public byte Code;
        public object CustomData { get; set; }
        public int Sender { get; set; }
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
        /// <summary>
        /// Only reliability is kept here; Photon's struct also carries delivery mode, encryption
        /// and channel.
        /// </summary>
        public bool Reliability { get; set; }
    }
}
