/*
 * Starts the attached SplineController following its path with no transform, with this object's
 * own transform, or with a given target, depending on the trigger called. The controller is cached
 * in Start, so the triggers rely on Start having run.
 */
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.Utilities.Spline;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    //Triggers the splineController on the object
    [RequireComponent(typeof(SplineController))]
    public class SplineAction : InteractionEvent
    {
        private SplineController spline;

        void Start()
        {
            spline = GetComponent<SplineController>();
        }

        public void Trigger()
        {
            InvokeEvent(() =>
            {
                spline.FollowSpline(null);
            });
        }
        
        public void TriggerSelf()
        {
            InvokeEvent(() =>
            {
                spline.FollowSpline(transform);
            });
        }

        public void Trigger_Targeted(Transform target)
        {
            InvokeEvent(() =>
            {
                spline.FollowSpline(target);
            });
        }
    }
}
