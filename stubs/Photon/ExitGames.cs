// Stand-in for Photon's ExitGames.Client.Photon: Hashtable (properties), EventData (a received event), SendOptions.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public partial class Hashtable : Dictionary<object, object>
    {
        public Hashtable()
        {
        }

        public Hashtable(IDictionary<object, object> source) : base(source)
        {
        }

        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set
            {
                base[key] = value;
            }
        }
    }

    public partial class EventData
    {
        public byte Code;
        public object CustomData { get; set; }
        public int Sender { get; set; }
    }

    public partial struct SendOptions
    {
        /// <summary>
        /// Carries no delivery settings here, unlike Photon, where this value marks reliable
        /// delivery.
        /// </summary>
        public static readonly SendOptions SendReliable = new SendOptions();
    }
}
