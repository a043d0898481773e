/*
 * Lets a character react to its territory: the territory calls TerritoryInvaded and
 * TerritoryExited, which pass the other object on to subscribers.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Environment.Territories.Character {
    public class TerritoryResident : HorseLibs.HorseBehaviour {
        public event Action<GameObject> OnTerritoryInvaded;
        public event Action<GameObject> OnTerritoryExited;

        private Territory myTerritory;

        public void TerritoryInvaded(GameObject other) {
            if (OnTerritoryInvaded != null) {
                OnTerritoryInvaded(other);
            }
        }

        public void TerritoryExited(GameObject other) {
            if (OnTerritoryExited != null) {
                OnTerritoryExited(other);
            }
        }

        public void Register(Territory territory) {
            myTerritory = territory;
        }

        /// <summary>
        /// Forwards to the registered territory, which reacts only if the interloper is inside the
        /// forget bound but outside the alert bound.
        /// </summary>
        public void PromptInvasion(GameObject interloper) {
            myTerritory.PromptInvastion(interloper);
        }
    }
}
