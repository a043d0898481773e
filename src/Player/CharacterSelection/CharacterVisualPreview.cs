/*
 * Switches a character preview between a shown character and an empty slot, using Animator
 * triggers to time the switch. Each public method starts a coroutine that fires a trigger, waits
 * on WaitForAnimation for that trigger, and only then toggles the visuals. Removing and adding
 * follow the same order: play Remove, wait, fire Add, then show either the empty slot or the
 * character.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Coroutine.Returns;
using Assets.Scripts.Player.Saving;
using Assets.Scripts.Utilities.Extensions;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Player.CharacterSelection
{
    public class CharacterVisualPreview : HorseBehaviour
    {
        [Header("Visualizations")]
        public GameObject character;
        public GameObject emptySlot;

        /// <summary>
        /// These strings must match trigger parameters on the Animator taken from this object in
        /// Awake.
        /// </summary>
        [Header("Animation Triggers")]
        public string mecanimSlideLeft = "Slide Left";
        public string mecanimSlideRight = "Slide Right";
        public string mecanimRemove = "Remove";
        public string mecanimAdd = "Add";

        private Animator animator;

        protected override void Awake()
        {
            base.Awake();
            animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Arriving from the right fires the slide-left trigger. SelectFromLeft mirrors this with
        /// slide-right.
        /// </summary>
        public void SelectFromRight(PlayerProfile profile)
        {
            this.StartCustomCoroutine(SelectSequence(profile, mecanimSlideLeft));
        }

        public void SelectFromLeft(PlayerProfile profile)
        {
            this.StartCustomCoroutine(SelectSequence(profile, mecanimSlideRight));
        }

        public void RemoveCurrent()
        {
            this.StartCustomCoroutine(RemoveSequence());
        }

        public void AddToCurrent(PlayerProfile profile)
        {
            this.StartCustomCoroutine(AddSequence(profile));
        }

        private IEnumerator SelectSequence(PlayerProfile profile, string trigger)
        {
            animator.SetTrigger(trigger);
            yield return new WaitForAnimation(animator, trigger, null);

            LoadProfile(profile);
        }

        private IEnumerator RemoveSequence()
        {
            animator.SetTrigger(mecanimRemove);
            yield return new WaitForAnimation(animator, mecanimRemove, null);

            // Add is fired in the same frame that the visuals switch to the empty slot.
            animator.SetTrigger(mecanimAdd);
            LoadProfile(null);
        }

        private IEnumerator AddSequence(PlayerProfile profile)
        {
            animator.SetTrigger(mecanimRemove);
            yield return new WaitForAnimation(animator, mecanimRemove, null);

            animator.SetTrigger(mecanimAdd);
            LoadProfile(profile);
        }

        private void LoadProfile(PlayerProfile profile)
        {
            // Exactly one of the two objects stays active: the character for a real profile, or
            // emptySlot for null.
            character.SetActive(profile != null);
            emptySlot.SetActive(profile == null);
        }
    }
}
