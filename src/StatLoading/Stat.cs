/*
 * Stat asset; Stats falls back to DefaultValue only when EnableDefaultValue is set.
 */
using UnityEngine;

namespace Assets.Scripts.StatLoading
{
    [CreateAssetMenu(menuName = "Data/Stats/Stat")]
    public class Stat : ScriptableObject
    {
        public bool EnableDefaultValue;

        public float DefaultValue;
    }
}
