using System;
using UnityEngine;

namespace Assets.Scripts.Pools.Types
{
    /// <summary>
    /// A prefab and its relative weight in a random choice.
    /// </summary>
    [Serializable]
    public class PrefabEntry
    {
        public GameObject prefab;
        public float weight = 1;
    }
}
