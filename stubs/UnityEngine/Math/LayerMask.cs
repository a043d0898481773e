// Stand-in for UnityEngine.LayerMask (engine physics masks): a 32-bit layer mask converting to and from int.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int mask;

        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };
        public override string ToString() => mask.ToString();
    }
}
