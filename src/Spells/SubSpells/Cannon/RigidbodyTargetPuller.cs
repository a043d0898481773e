/*
 * Lets TargetPuller steer a physics-driven object by reading and writing its Rigidbody velocity
 * directly.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.Cannon
{
    public class RigidbodyTargetPuller : TargetPuller
    {
        [CompRef] private Rigidbody body;

        protected override Vector3 Velocity
        {
            get { return body.velocity; }
            set { body.velocity = value; }
        }
    }
}
