/*
 * Flies a projectile on a curving arc toward the player's AimTarget. Activate launches it along
 * initialDirection at spell speed and picks a random offset around the target. Move, which runs
 * each frame in place of straight flight, turns the velocity toward a target point that chases the
 * moving target at a limited speed. Deflect drops the target and sends the projectile to a fixed
 * point instead.
 */
using Assets.Scripts.Application;
using Assets.Scripts.GameCharacter.Helpers;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.Projectile
{
    public class PointArcProjectile : ProjectileController
    {
        [SerializeField] private Vector3 initialDirection;
        [SerializeField] private float rotateSpeed;
        [SerializeField] private Vector2 randomOffset;
        [SerializeField] private float targetFollowSpeed;

        private Vector3 velocity;

        private Vector3 targetPoint;
        private Transform targetObject;
        private Vector3 targetObjectOffset;

        protected override void Move()
        {
            if (targetObject != null)
            {
                // The aim point lags behind the target, moving at most targetFollowSpeed per
                // second, so a moving player can outrun the arc.
                targetPoint = Vector3.MoveTowards(targetPoint, targetObject.position + targetObjectOffset, targetFollowSpeed * Time.deltaTime);
            }

            Vector3 targetDirection = (targetPoint - transform.position).normalized;

            // RotateTowards takes radians, so rotateSpeed is radians per second, and a zero
            // magnitude delta keeps the speed constant.
            velocity = Vector3.RotateTowards(velocity, targetDirection, rotateSpeed * Time.deltaTime, 0f);

            transform.forward = velocity;
            transform.position += velocity * Time.deltaTime;
        }

        public override void Activate()
        {
            base.Activate();

            targetObject = GlobalRequirements.Instance.Player.GetComponentInChildren<AimTarget>().transform;
            targetPoint = targetObject.position;
            // The offset is random on the horizontal x and z axes only, within 0 to randomOffset
            // on each.
            targetObjectOffset = new Vector3(Random.Range(0, randomOffset.x), 0, Random.Range(0f, randomOffset.y));

            velocity = initialDirection.normalized * Properties.Speed;
        }

        public void Deflect(Vector3 newTarget)
        {
            targetPoint = newTarget;
            targetObject = null;

            // The velocity restarts from initialDirection at full speed, so the deflected shot
            // arcs again toward its new point.
            velocity = initialDirection.normalized * Properties.speed;
        }
    }
}
