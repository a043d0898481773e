/*
 * Base for head bones that aim at a world point; BaseStart places that point 100 units ahead along
 * forward, rotated by the startOffset Euler angles.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Effects.HeadLookControllers
{
    public abstract class BoneHead : HorseBehaviour
    {
        public Vector3 startOffset;
        public Vector3 target;

        protected void BaseStart()
        {
            Vector3 forward = Quaternion.Euler(startOffset) * transform.forward;
            target = transform.position + forward * 100f;
        }
    }
}
