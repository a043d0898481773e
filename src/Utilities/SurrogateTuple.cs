using System;
using UnityEngine;

namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// Work item for Surrogator: Target is kept until DoneCheck holds, then Done gets the tuple.
    /// </summary>
    public class SurrogateTuple
    {
        public GameObject Target { get; set; }
        public Func<bool> DoneCheck { get; set; }
        public Action<SurrogateTuple> Done { get; set; }
    }
}
