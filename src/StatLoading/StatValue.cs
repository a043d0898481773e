/*
 * Immutable float holder for a stat; converting a null instance to float throws.
 */
using UnityEngine;

namespace Assets.Scripts.StatLoading
{
    public class StatValue
    {
        public float Value { get; private set; }

        public StatValue(float value)
        {
            Value = value;
        }

        public static implicit operator float(StatValue value) => value.Value;
    }
}
