/*
 * Drives a two-axis turret: each LateUpdate it yaws an outer transform and pitches an inner one
 * toward a target, using a velocity spring capped at maxSpeed and damped each frame. Recoil and
 * fail animations are curve offsets added on top of the spring angles. A gear follows the pitch,
 * and a spinner ramps up while a target is set. When a ragdoll event arrives on the root object,
 * the pose is copied onto the turret in the new body.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Ragdoll;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace CharacterScripts.TorTurret
{
    public class TorTurretAim : HorseBehaviour, EventListener<RagdollEvent>
    {
        [SerializeField] private Transform xAxis, yAxis, gear;
        [SerializeField] private GameObject root;
        [SerializeField] private Transform target;

        /// <summary>
        /// Acceleration en rotation
        /// </summary>
        [SerializeField] private float acceleration;

        [SerializeField] private float damping;

        [SerializeField] private float maxSpeed, gearRatio, yMin, yMax;

        [SerializeField] private Transform spinner;
        [SerializeField] private float spinSpeedAcceleration, spinSpeed;

        [SerializeField] private AnimationCurve recoilCurve, failCurve;

        /// <summary>
        /// Angular velocities in degrees per second: x drives yaw and y drives pitch.
        /// </summary>
        private Vector2 velocity;
        /// <summary>
        /// Spring-driven yaw (x) and pitch (y) angles, kept apart from the curve offsets added at
        /// display time.
        /// </summary>
        private Vector2 current;

        /// <summary>
        /// Each time sits at its curve's end when idle, and 0 restarts that curve.
        /// </summary>
        private float recoilTime, recoilEnd, failTime, failEnd, currentSpinSpeed;

        public void SetTarget(Transform newTarget)
        {
            // Prefers a child AimTarget as the point to aim at, falling back to the given
            // transform itself.
            var aimTarget = newTarget?.GetComponentInChildren<AimTarget>();
            if (aimTarget == null)
            {
                target = newTarget;
                return;
            }
            target = aimTarget.transform;
        }

        protected override void Awake()
        {
            base.Awake();
            // Seeds the spring from the authored pose so the turret does not snap on its first
            // frame.
            current = new Vector2(xAxis.localEulerAngles.y, yAxis.localEulerAngles.x);
            recoilEnd = recoilCurve.MaxTime();
            // Starting each time at its curve's end keeps both offsets at zero until Recoil or
            // SetFail is called.
            recoilTime = recoilEnd;
            failEnd = failCurve.MaxTime();
            failTime = failEnd;

            EventManager.RegisterListener(this, root);
        }

        private void LateUpdate()
        {
            // With no target, the turret aims 10 units along its own forward, which returns it to
            // rest.
            var targetPos = target == null ? transform.position + (transform.forward * 10) : target.position;

            float recoilOffset = 0f;
            if (recoilTime < recoilEnd)
            {
                recoilOffset = recoilCurve.Evaluate(recoilTime);
                recoilTime += Time.deltaTime;
            }

            float failOffset = 0f;
            if (failTime < failEnd)
            {
                failOffset = failCurve.Evaluate(failTime);
                failTime += Time.deltaTime;
                Debug.Log(failOffset);
            }
            
            var projectedTargetPosX = GameMath.ProjectPointOnPlane(transform.up, xAxis.position, targetPos);

            // Compares the target's yaw against the spring angle, not the rendered angle, so the
            // fail offset never feeds back. Example: desired 30 and current 10 gives DeltaAngle
            // -20, negated to +20.
            var deltaAngleX = -Mathf.DeltaAngle(Vector3.SignedAngle(transform.forward, (projectedTargetPosX - xAxis.position).normalized, transform.up), current.x);

            velocity.x += deltaAngleX * Time.deltaTime * acceleration;
            velocity.x = Mathf.Clamp(velocity.x, -maxSpeed, maxSpeed);
            current.x += velocity.x * Time.deltaTime;
            xAxis.localEulerAngles = new Vector3(0, current.x + failOffset, 0);
            // Lerp by damping times deltaTime bleeds off speed every frame.
            velocity.x = Mathf.Lerp(velocity.x, 0, damping * Time.deltaTime);

            var projectedTargetPosY = GameMath.ProjectPointOnPlane(xAxis.right, yAxis.position, targetPos);
            var y = Mathf.Clamp(Vector3.SignedAngle(xAxis.forward, (projectedTargetPosY - yAxis.position).normalized, xAxis.right), yMin, yMax);
            // Reads the rendered pitch, which includes the recoil offset, so the spring pulls
            // against the recoil kick.
            var deltaAngleY = Mathf.DeltaAngle(y, yAxis.localEulerAngles.x);
            velocity.y += deltaAngleY * Time.deltaTime * acceleration;
            velocity.y = Mathf.Clamp(velocity.y, -maxSpeed, maxSpeed);
            current.y -= velocity.y * Time.deltaTime;
            yAxis.localEulerAngles = new Vector3(current.y + recoilOffset, 0, 0);
            velocity.y = Mathf.Lerp(velocity.y, 0, damping * Time.deltaTime);
            gear.localEulerAngles = new Vector3(yAxis.localEulerAngles.x * gearRatio, 0, 0);
            // The spinner speed eases toward spinSpeed only while a target is set, and back toward
            // 0 otherwise.
            currentSpinSpeed = Mathf.MoveTowards(currentSpinSpeed, target == null ? 0 : spinSpeed, Time.deltaTime * spinSpeedAcceleration);
            spinner.localEulerAngles = new Vector3(0, 0, spinner.localEulerAngles.z + currentSpinSpeed * Time.deltaTime);
        }

        public void Recoil()
        {
            recoilTime = 0;
        }

        /// <summary>
        /// Call to make the turret stop and fail
        /// </summary>
        public void SetFail()
        {
            // Clearing the target sends the aim to rest and winds the spinner down while the fail
            // curve plays.
            SetTarget(null);
            failTime = 0;
        }

        public void HandleEvent(RagdollEvent evt)
        {
            var newTurret = evt.NewBody.GetComponentInChildren<TorTurretAim>();
            // Copies world-space pose only, so the replacement body begins where this one stopped.
            newTurret.xAxis.rotation  = xAxis.rotation;
            newTurret.yAxis.rotation = yAxis.rotation;
            newTurret.gear.rotation = gear.rotation;
            newTurret.spinner.rotation = spinner.rotation;
            
            newTurret.xAxis.position  = xAxis.position;
            newTurret.yAxis.position = yAxis.position;
            newTurret.gear.position = gear.position;
            newTurret.spinner.position = spinner.position;
        }
    }
}
