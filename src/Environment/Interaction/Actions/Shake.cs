/*
 * Tips the object around a pivot point when it is struck, then eases it back. The first Trigger of
 * a shake records the rest position and rotation. Every Trigger rotates the object by effect
 * degrees about the strike direction turned 90 degrees around world up. Update then lerps the
 * object back each frame until it is close enough in both angle and distance, and finally snaps it
 * to rest.
 */
using System;
using Assets.Scripts.GameCharacter.Vitals;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    [Serializable]
    public class Shake : InteractionEvent
    {
        public float effect = 50;
        public float rotationRecoveryLerpSpeed = 10;
        public float positionRecoveryLerpSpeed = 10;
        public float recoveryCompleteAngle = 5;
        public float recoveryCompleteDistance = 0.1f;
        public Vector3 pivot;

        private bool shaking;
        private Quaternion originalRotation;
        private Vector3 originalPosition;

        private void Update()
        {
            if (!shaking) return;

            transform.rotation = Quaternion.Lerp(transform.rotation, originalRotation, rotationRecoveryLerpSpeed * Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, originalPosition, positionRecoveryLerpSpeed * Time.deltaTime);

            //If we're close enough, snap back (and stop shaking)
            if (Quaternion.Angle(transform.rotation, originalRotation) < recoveryCompleteAngle &&
                Vector3.Distance(transform.position, originalPosition) < recoveryCompleteDistance)
            {
                transform.rotation = originalRotation;
                transform.position = originalPosition;
                shaking = false;
            }
        }

        private void Pivot(Vector3 direction, float angle)
        {
            Vector3 pivotPoint = transform.position + pivot;
            // A strike along +Z (0,0,1) gives the +X axis (1,0,0), perpendicular to the strike.
            Vector3 axis = Quaternion.AngleAxis(90, Vector3.up) * direction;
            transform.RotateAround(pivotPoint, axis, angle);
        }

        public void Trigger(StrikeInfo strikeInfo)
        {
            InvokeEvent(() =>
            {
                // Further hits during a shake keep the first rest pose, so stacked hits still
                // recover to where the object started.
                if (!shaking)
                {
                    //Setup
                    originalPosition = transform.position;
                    originalRotation = transform.rotation;
                }

                shaking = true;
                
                Pivot(strikeInfo.Direction, effect);
            });
        }
        
        private void OnDrawGizmosSelected()
        {
            //Draw the pivot point
            Gizmos.DrawWireSphere(transform.position + pivot, 0.2f);
        }
    }
}
