/*
 * Prepares a hidden ragdoll copy of the character in advance and swaps it in when the character is
 * killed. Start instantiates the prefab, records each bone's local pose, places the ragdoll under
 * a shared Ragdolls parent and subscribes to the character's killed event. It is guarded so
 * GetRagdoll can force it to run early. On death the bones are reset to the recorded pose, placed
 * at the character, activated and announced with a RagdollEvent. The ragdoll then gets the
 * character's recent velocity plus a push along the strike, applied on a zero-delay timer, and
 * StopRagdollWhenStill is woken if present.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Application.Logging;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.StatLoading;
using Assets.Scripts.Utilities;
using UnityEngine;
using UnityEngine.Events;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Assets.Scripts.GameCharacter.Ragdoll
{
    [MonoDoc("Creates a ragdoll from a prefab when an entity dies.")]
    [RequireComponent(typeof(MotionAnalyzer))]
    [RequireComponent(typeof(Character))]
    public class RagdollOnDeath : HorseBehaviour
    {
        [Tooltip("Ragdoll prefab. This should look exactly like the character, but with all physical bones.")]
        public GameObject ragdollPrefab;
        [Tooltip("How much to multiply the strike direction by when calculating ragdoll velocity")]
        public Stat strikeDirectionEffectStat;
        [CompRef] private Stats stats;
        private GameObject ragdoll;
        private MotionAnalyzer motionPredictor;
        private StopRagdollWhenStill sleeper;
        private Dictionary<Transform, RestPosition> restPositions;
        private StatValue strikeDirectionEffect;
        /// <summary>
        /// Lets GetRagdoll call Start before Unity does, and keeps Unity's later call from creating
        /// a second ragdoll.
        /// </summary>
        private bool started = false;

        private void Start()
        {
            if (started) return;
            started = true;
            strikeDirectionEffect = stats.Get(strikeDirectionEffectStat);
            ragdoll = Instantiate(ragdollPrefab);
            if (ragdoll == null)
            {
                Logger.Error("Unable to instantiate " + ragdoll);
                return;
            }

            // Records every descendant transform except the root. The root is positioned from the
            // character instead of from a stored pose.
            restPositions = ragdoll.GetComponentsInChildren<Transform>()
                .Where(t => t != ragdoll.transform)
                .ToDictionary(t => t, t => new RestPosition(t));
            // The ragdoll stays inactive until the character dies.
            ragdoll.SetActive(false);
            ragdoll.transform.parent = GlobalParent.GetSubParent("Ragdolls");
            GetComponent<Character>().events.killedEvents.AddListener(HandleKilled);
            motionPredictor = GetComponent<MotionAnalyzer>();
            sleeper = ragdoll.GetComponent<StopRagdollWhenStill>();
        }

        public GameObject GetRagdoll()
        {
            Start();
            return ragdoll;
        }

        private void HandleKilled(StrikeInfo strike)
        {
            // Puts every bone back in the local pose recorded in Start before the ragdoll is
            // placed and shown.
            foreach (var pair in restPositions)
            {
                pair.Value.Apply(pair.Key);
            }

            ragdoll.transform.position = transform.position;
            ragdoll.transform.rotation = transform.rotation;
            ragdoll.SetActive(true);
            EventManager.Trigger(new RagdollEvent(strike, ragdoll), gameObject);

            // Example: a character moving at (0, 0, 3) per second, struck along +x with an effect
            // stat of 2, gets (2, 0, 3). Only the strike's direction counts, because it is
            // normalized.
            var ragdollVelocity = motionPredictor.World.AverageMovePerSecond;
            ragdollVelocity += strike.Direction.normalized * strikeDirectionEffect;

            // The velocity is computed now and captured by the timer callback, which sets it after
            // SetActive.
            PermaTime.StartTimer(0f, () =>
            {
                SetVelocities(ragdollVelocity);
            });
            if (sleeper != null) sleeper.WakeUp();
        }

        private void SetVelocities(Vector3 velocity)
        {
            // Only bodies that are non-kinematic at this moment get the velocity, and all of them
            // get the same value.
            foreach (var body in ragdoll.GetComponentsInChildren<Rigidbody>().Where(b => !b.isKinematic))
            {
                body.velocity = velocity;
            }
        }

        /// <summary>
        /// Snapshot of a transform's local position and rotation, restored by Apply.
        /// </summary>
        private class RestPosition
        {
            public Vector3 Position;
            public Quaternion Rotation;

            public RestPosition(Transform transform)
            {
                Position = transform.localPosition;
                Rotation = transform.localRotation;
            }

            public void Apply(Transform transform)
            {
                transform.localPosition = Position;
                transform.localRotation = Rotation;
            }
        }
    }
}
