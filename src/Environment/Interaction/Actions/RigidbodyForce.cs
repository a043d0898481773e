/*
 * Holds two interaction events: one pushes the attached Rigidbody with a fixed, given or
 * strike-derived force, and the other flips or sets an Animator bool parameter through
 * InvokeEvent.
 */
using System;
using Assets.Scripts.GameCharacter.Vitals;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions {
    [RequireComponent(typeof(Rigidbody))]
    public class RigidbodyForce : InteractionEvent {
        public Vector3 force;
        public ForceMode forceMode;
        public float strikeInfoMultiplier;
        private Rigidbody body;

        void Start() {
            body = GetComponent<Rigidbody>();
        }

        public void Trigger() => body.AddForce(force, forceMode);
        public void Trigger(Vector3 forceOverride) => body.AddForce(forceOverride, forceMode);
        /// <summary>
        /// Only the strike's direction is kept: a direction of (0,0,4) with multiplier 10 gives a
        /// force of (0,0,10), whatever the strike's length.
        /// </summary>
        public void Trigger(StrikeInfo forceOverride) => body.AddForce(forceOverride.Direction.normalized * strikeInfoMultiplier, forceMode);
    }

    public class ToggleAnimatorBool : InteractionEvent {
        [SerializeField] private string defaultParameter;
        private Animator anim;

        protected override void Awake() {
            anim = GetComponent<Animator>();
        }

        public void Trigger() {
            Trigger(defaultParameter);
        }

        public void Set(bool state) => InvokeEvent(() => anim.SetBool(defaultParameter, state));

        public void Trigger(string parameter) {
            InvokeEvent(() => {
                // Reads the current value and writes its inverse, so each call flips the
                // parameter.
                anim.SetBool(parameter, !anim.GetBool(parameter));
            });
        }
    }

}
