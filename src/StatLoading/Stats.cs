/*
 * Per-object stat table, built lazily on the first Get from the assigned definition and this
 * object's overrides. Get also looks up stats missing from the table in the overrides or the
 * stat's default, and caches what it finds into the same dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Inspector;
using System.Linq;

namespace Assets.Scripts.StatLoading
{
    public class Stats : MonoBehaviour
    {
        [SerializeField]
        private StatsDefinition stats;
        [SerializeField]
        private StatAssignment[] overrides;

        /// <summary>
        /// All of the stats managed by this object.
        /// </summary>
        private Dictionary<Stat, StatValue> values;

        private void Init()
        {
            // Builds the table only once; later changes come only through SetStats, which replaces
            // the whole table and drops cached entries.
            if (values != null)
                return;
            SetStats(stats);
        }

        public void SetStats(StatsDefinition newStats)
        {
            values = new Dictionary<Stat, StatValue>();
            if (newStats == null)
                return;
            foreach (var assignment in newStats.Assignments)
            {
                // An override for the same stat wins, e.g. a definition value of 5 with an
                // override of 8 stores 8.
                var over = overrides.FirstOrDefault(o => o.Stat == assignment.Stat) ?? assignment;
                values[assignment.Stat] = new StatValue(over.Value);
            }
        }

        public StatValue Get(Stat stat, bool silent = false)
        {
            Init();
            if (stat == null)
            {
                if (!silent)
                    Debug.Log("Stat was null!", gameObject);
                return null;
            }
            if (values != null && values.TryGetValue(stat, out StatValue value))
                return value;
            // Overrides for stats absent from the definition are found here and then cached, so
            // the search runs once per stat.
            var ov = overrides.FirstOrDefault(o => o.Stat == stat);
            if (ov != null)
                return values[stat] = new StatValue(ov.Value);
            if (stat.EnableDefaultValue)
                return values[stat] = new StatValue(stat.DefaultValue);
            if (!silent)
                Debug.Log($"Unable to find stat for {stat} on {gameObject.name}");
            // An unknown stat gives null, and converting that to float throws.
            return null;
        }
    }
}
