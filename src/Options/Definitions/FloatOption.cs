/*
 * A float option asset, made from the Options/Float menu, with a minimum and maximum set in the
 * inspector.
 */
using UnityEngine;

namespace Assets.Scripts.Options.Definitions
{
    [CreateAssetMenu(menuName = "Options/Float")]
    public class FloatOption : OptionDefinition<float>
    {
        [SerializeField] private float minValue;
        [SerializeField] private float maxValue;
        public float MinValue => minValue;
        public float MaxValue => maxValue;
    }
}
