/*
 * Serializable pair of a stat and a value, used in definitions and as per-object overrides.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.StatLoading
{
    [Serializable]
    public class StatAssignment
    {
        public Stat Stat => stat;
        public float Value => value;

        [SerializeField]
        private string name;
        [SerializeField]
        private Stat stat;
        [SerializeField]
        private float value;

        /// <summary>
        /// Refreshes the Inspector label to the stat asset's name, or "Empty" when no stat is set.
        /// </summary>
        public void Validate()
        {
            name = stat == null ? "Empty" : stat.name;
        }
    }
}
