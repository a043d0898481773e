/*
 * Keeps a list of resident characters and interlopers for one area, using two bounders: entering
 * the alert bounder makes an object an interloper, and it stays one until it leaves the forget
 * bounder. Each change is passed to every resident's TerritoryResident, and residents registered
 * later are told about interlopers already present.
 */
using Assets.Scripts.Environment.Territories.Character;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Environment.Territories {
    public class Territory : HorseLibs.HorseBehaviour {
        [SerializeField] private TerritoryBounder alertBounder;
        [SerializeField] private TerritoryBounder forgetBounder;

        private List<GameObject> residents;
        private List<GameObject> interlopers;

        protected override void Awake() {
            residents = new List<GameObject>();
            interlopers = new List<GameObject>();

            alertBounder.OnEnter += Enter;
            forgetBounder.OnExit += Exit;
        }

        public void RegisterResident(GameObject character) {
            residents.Add(character);

            // If an interloper was first the character would never be alerted
            foreach (GameObject interloper in interlopers) {
                AlertInvaded(character, interloper);
            }
        }

        public void PromptInvastion(GameObject interloper) {
            // Lets a resident pull in an object lingering between the two bounds, which would
            // otherwise not count until it entered the alert bounder.
            if (forgetBounder.Contains(interloper) && !alertBounder.Contains(interloper)) {
                Enter(interloper);
            }
        }

        private void Enter(GameObject other) {
            // you can enter when already exiting and enter alert when you are already in forget
            if (interlopers.Contains(other)) {
                return;
            }

            // Example: an object enters alert, then leaves alert but stays in forget; it remains
            // an interloper until it leaves forget.
            interlopers.Add(other);

            foreach (GameObject resident in residents) {
                AlertInvaded(resident, other);
            }
        }

        private void Exit(GameObject other) {
            // You cannot exit when not in
            if (!interlopers.Contains(other)) {
                return;
            }

            interlopers.Remove(other);

            foreach (GameObject resident in residents) {
                AlertExited(resident, other);
            }
        }

        /// <summary>
        /// Each resident is expected to carry a TerritoryResident on itself or a child.
        /// </summary>
        private void AlertInvaded(GameObject resident, GameObject interloper) {
            resident.GetComponentInChildren<TerritoryResident>().TerritoryInvaded(interloper);
        }

        private void AlertExited(GameObject resident, GameObject interloper) {
            resident.GetComponentInChildren<TerritoryResident>().TerritoryExited(interloper);
        }
    }
}
