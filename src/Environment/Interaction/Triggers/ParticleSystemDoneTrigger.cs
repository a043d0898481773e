/*
 * Fires its event once a particle system on this object goes from alive to dead. Nothing happens
 * until StartWaiting is called, which caches the system and starts the waiting coroutine.
 */
using System.Collections;
using Assets.Scripts.Coroutine.Returns;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction.Triggers
{
    [MonoDoc("Calls events after a particle system changes from alive to dead. Note that it will not call events if started dead.")]
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleSystemDoneTrigger : InteractionEvent
    {
        [SerializeField] private UnityEvent events = default;
        public event UnityAction OnDone
        {
            add => events.AddListener(value);
            remove => events.RemoveListener(value);
        }
        
        private ParticleSystem particles;

        public void StartWaiting()
        {
            particles = GetComponent<ParticleSystem>(); 
            this.StartCustomCoroutine(Wait());
        }

        private IEnumerator Wait()
        {
            // Waiting for alive first means a system that never plays never fires. IsAlive(true)
            // also counts child particle systems.
            yield return new WaitForTrue(() => particles.IsAlive(true));
            yield return new WaitForTrue(() => !particles.IsAlive(true));
            
            InvokeEvent(events.Invoke);
        }
    }
}
