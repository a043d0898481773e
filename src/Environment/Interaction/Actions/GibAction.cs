/*
 * Plays a paused particle system aimed along a strike. Awake pauses it and its children. Trigger
 * faces the transform along the strike direction, adds offset as a local Euler rotation, then
 * plays it with its children.
 */
using Assets.Scripts.GameCharacter.Vitals;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    [RequireComponent(typeof(ParticleSystem))]
    public class GibAction : InteractionEvent
    {
        public Vector3 offset;
        
        private ParticleSystem particles;

        protected override void Awake()
        {
            particles = GetComponent<ParticleSystem>();
            particles.Pause(true);
        }

        public void Trigger(StrikeInfo info)
        {
            InvokeEvent(() =>
            {
                transform.forward = info.Direction;
                transform.Rotate(offset);
                particles.Play(true);
            });
        }
    }
}
