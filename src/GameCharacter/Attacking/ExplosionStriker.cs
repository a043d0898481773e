/*
 * Deals radial damage once each time the object is enabled. Targets are colliders in the layer
 * mask within the blast radius that pass the character filter and have no blocking geometry
 * between them and the centre. Damage follows a falloff curve over the normalised distance, and
 * the main camera flashes at the blast position.
 */
using Assets.Scripts.Application;
using Assets.Scripts.Effects.Post;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Attacking
{
    public class ExplosionStriker : HorseBehaviour
    {
        [SerializeField] private float blastRadius;
        [SerializeField] private int damage;
        [SerializeField] private float screenFlash;
        [SerializeField] private DamageType damageType;
        [SerializeField] private float knockback;
        [SerializeField] private float stun = 1f;
        [SerializeField] private LayerMask layerMask, blockingLayerMask;
        [SerializeField] private CharacterFilter filter;
        [SerializeField] private AnimationCurve falloff;

        private void OnEnable()
        {
            // Runs on every enable, so re-enabling the object detonates again.
            foreach (Collider potential in Physics.OverlapSphere(transform.position, blastRadius, layerMask))
            {
                if (
                    filter.Matches(potential)
                )
                {
                    // Both endpoints are pulled a tenth of the way inward, so the linecast skips
                    // the first and last tenth of the segment between centre and target.
                    var start = Vector3.Lerp(transform.position, potential.transform.position, 0.1f);
                    var end = Vector3.Lerp(potential.transform.position, transform.position, 0.1f);
                    if (!Physics.Linecast(start, end, out RaycastHit hit, blockingLayerMask))
                    {
                        Strike(potential);
                    }
                }
            }
            
            // The flash happens even when nothing was struck.
            GlobalRequirements.Instance.mainCamera.GetComponent<CameraFlash>().FlashAtPosition(transform.position, screenFlash);
        }

        private void Strike(Collider c)
        {
            CharacterHitBox target = c.GetComponent<CharacterHitBox>();
            if (target != null)
            {
                // The raw displacement, not normalised, is passed to the strike as its direction.
                var disp = c.transform.position - transform.position;

                var dist = disp.magnitude;
                // Damage is the curve at distance over radius times base damage, rounded; radius
                // 4, distance 2, curve value 0.5 and damage 30 give 15.
                var dam = Mathf.RoundToInt(falloff.Evaluate(dist / blastRadius) * damage);
                StrikeInfo strike = new StrikeInfo(gameObject, filter, dam, transform.position, disp, damageType, knockback, stun);
                target.Strike(strike);
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, blastRadius);
        }
    }
}
