/*
 * Each frame looks for time bubbles around this object, trigger colliders included, and asks every
 * bubble found to freeze it; a TimeFreezer is required alongside.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using Assets.Scripts.Mechanics;

namespace Assets.Scripts.Spells.SubSpells.TimeBubble
{
    [MonoDoc("Actively scans for itself hitting a Time Bubble. Used on objects that wouldn't otherwise be detected by a time bubble, like some projectiles.")]
    [RequireComponent(typeof(TimeFreezer))]
    public class TimeBubbleScanner : HorseBehaviour
    {
        [SerializeField] private LayerMask layerMask;
        [SerializeField] private float radius;

        private void Update()
        {
            // Collide makes trigger volumes count whatever the global query setting; FreezeTarget
            // is called again every frame the object stays inside.
            Collider[] hits = Physics.OverlapSphere(transform.position, radius, layerMask, QueryTriggerInteraction.Collide);
            foreach(Collider hit in hits)
            {
                TimeBubbleController bubble = hit.GetComponent<TimeBubbleController>();
                if(bubble != null)
                {
                    bubble.FreezeTarget(gameObject);
                }
            }
        }
    }
}
