/*
 * Integer option asset that adds serialized minimum and maximum values, exposed read-only, to the
 * OptionDefinition base.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Options.Definitions
{
    [CreateAssetMenu(menuName = "Options/Integer")]
    public class IntOption : OptionDefinition<int>
    {
        [SerializeField] private int minValue;
        [SerializeField] private int maxValue;
        public int MinValue => minValue;
        public int MaxValue => maxValue;
    }
}
