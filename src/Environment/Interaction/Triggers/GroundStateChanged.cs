/*
 * Watches a midair tester on the same object every frame and fires one event when the object lands
 * and another when it leaves the ground. Start records the initial state without firing, and
 * Update fires only when that state changes.
 */
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction.Triggers
{
    [MonoDoc("Calls events when midair tester changes it's returned value")]
    public class GroundStateChanged : InteractionEvent
    {
        [SerializeField] private UnityEvent groundedEvents;
        public event UnityAction OnGrounded
        {
            add => groundedEvents.AddListener(value);
            remove => groundedEvents.RemoveListener(value);
        }

        [SerializeField] private UnityEvent airedEvents;
        public event UnityAction OnAired
        {
            add => airedEvents.AddListener(value);
            remove => airedEvents.RemoveListener(value);
        }

        private MidairTester midairTester;
        private RayMidairTester rayMidairTester;

        private bool previousAiredState;

        private void Start()
        {
            midairTester = GetComponent<MidairTester>();
            rayMidairTester = GetComponent<RayMidairTester>();
            // Throws MissingComponentException here if neither tester is present.
            previousAiredState = IsMidair();
        }

        private void Update()
        {
            bool currentAirState = IsMidair();
            if (currentAirState == previousAiredState) return;

            if (currentAirState != true)
            {
                InvokeEvent(groundedEvents.Invoke);
            }
            else
            {
                InvokeEvent(airedEvents.Invoke);
            }

            // The state is stored even when InvokeEvent skips the call, so each transition is
            // reported at most once.
            previousAiredState = currentAirState;
        }

        private bool IsMidair()
        {
            // MidairTester wins when both testers are present.
            if (midairTester) return midairTester.IsMidair;
            if (rayMidairTester) return rayMidairTester.IsMidair;
            throw new MissingComponentException("No midair tester!");
        }
    }
}
