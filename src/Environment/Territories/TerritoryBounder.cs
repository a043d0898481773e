/*
 * Merges the TerritoryBound children of this object into a single region: their enter and exit
 * events feed shared bookkeeping, and OnEnter and OnExit fire only when the region goes from empty
 * to occupied and back. Awake expects each direct child to carry a TerritoryBound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Environment.Territories {
    public class TerritoryBounder : HorseLibs.HorseBehaviour {
        public event Action<GameObject> OnEnter;
        public event Action<GameObject> OnExit;

        /// <summary>
        /// Counts live contacts from all objects together, not per object.
        /// </summary>
        private int occupation;
        private List<GameObject> occupants;

        protected override void Awake() {
            occupants = new List<GameObject>();

            foreach (Transform child in transform) {
                TerritoryBound bound = child.GetComponent<TerritoryBound>();
                bound.OnEnter += Enter;
                bound.OnExit += Exit;
            }
        }

        private void Enter(GameObject other) {
            // One entry per contact, so an object stays an occupant until it leaves its last bound.
            occupants.Add(other);
            // Fires only on the first contact while the region is empty; later objects entering an
            // occupied region raise no event.
            if (occupation == 0 && OnEnter != null) {
                OnEnter(other);
            }
            occupation++;
        }

        private void Exit(GameObject other) {
            if (occupants.Contains(other)) {
                occupants.Remove(other);
            }
            // Fires only when the last contact leaves, passing whichever object left last.
            if (occupation == 1 && OnExit != null) {
                OnExit(other);
            }
            occupation--;
        }

        public bool Contains(GameObject other) {
            return occupants.Contains(other);
        }
    }
}
