/*
 * Jolts a head bone away from the camera and lets the offset decay. Either Recoil overload adds to
 * the pending impulse and, on the first call of a pulse, disables the listed behaviours.
 * LateUpdate then adds the impulse to the head each frame, shrinks it, and re-enables those
 * behaviours once it is small.
 */
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Enabling;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Effects
{
    public class BoneHeadRecoil : HorseBehaviour
    {
        [SerializeField]
        private Behaviour[] disableDuringRecoil;

        [SerializeField]
        private float speed;

        [SerializeField]
        private Transform head;

        [SerializeField]
        private float movingMultiplier;

        [CompRef]
        private MotionAnalyzer motion;
        private Vector3 impulse;
        private bool pulsing;

        public void Recoil(float force)
        {
            if (Camera.main == null)
                return;

            Vector3 direction = -Vector3.ProjectOnPlane(Camera.main.transform.forward, transform.up).normalized;

            // Movement faster than 1 unit per second (squared speed above 1) scales the kick by
            // movingMultiplier.
            float motionMultiplier = motion.World.AverageMovePerSecond.sqrMagnitude > 1f ? movingMultiplier : 1f;
            Recoil(direction * force * motionMultiplier);
        }

        public void Recoil(Vector3 impulseVector)
        {
            impulse += impulseVector;

            if (!pulsing)
            {
                pulsing = true;
                this.Enable(disableDuringRecoil, false);
            }
        }

        private void LateUpdate()
        {
            if (!pulsing)
                return;

            head.position += impulse;
            // The impulse is added again every frame while it decays, so the head's total
            // displacement is the sum of the shrinking impulses.
            impulse = Vector3.Lerp(impulse, Vector3.zero, speed * Time.deltaTime);

            // Below a squared length of 1e-3 (about 0.03 units) the pulse ends.
            if (impulse.sqrMagnitude < 1e-3f)
            {
                pulsing = false;
                this.EndEnable(disableDuringRecoil);
            }
        }
    }
}
