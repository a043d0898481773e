/*
 * Lets TargetPuller steer an object that moves along its own forward axis, treating
 * transform.forward as the velocity so only its facing is turned.
 */
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.Cannon
{
    public class TransformTargetPuller : TargetPuller
    {
        protected override Vector3 Velocity
        {
            get
            {
                return transform.forward;
            }
            set
            {
                transform.forward = value;
            }
        }
    }
}
