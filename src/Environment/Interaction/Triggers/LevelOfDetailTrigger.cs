/*
 * Picks a distance band between the main camera and this object and fires that band's event when
 * the band changes. OnEnable starts a coroutine that checks every updateTime seconds. CheckSlots
 * measures the distance, takes the first matching slot and compares it with the last one, so the
 * first successful check always fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction.Triggers
{
    public class LevelOfDetailTrigger : HorseBehaviour
    {
        [SerializeField] private LODSlot[] slots;

        [Tooltip("If true, the system will wait one frame before performing the intial check. Allows components to initialize themselves.")]
        [SerializeField] private bool delayFrame = true;
        [SerializeField] private float updateTime = 2;

        private LODSlot currentSlot;

        private Transform cam;

        private void OnEnable()
        {
            cam = UnityEngine.Camera.main.transform;
            StartCoroutine(CheckSlotRoutine());
        }

        private IEnumerator CheckSlotRoutine()
        {
            // Yielding 0 waits a single frame.
            if (delayFrame) yield return 0;

            while (true)
            {
                CheckSlots();
                yield return new WaitForSeconds(updateTime);
            }
        }

        private void CheckSlots()
        {
            float distance = Vector3.Distance(transform.position, cam.position);
            // Array order settles overlaps and shared edges: with slots [0,10) and [10,infinite),
            // a distance of exactly 10 picks the second.
            LODSlot match = slots.FirstOrDefault(slot => slot.IsWithinRange(distance));

            // A distance no slot covers logs an error and keeps the previous slot.
            if (match == null)
            {
                Debug.LogError("No slots found!");
                return;
            }

            if (match != currentSlot)
            {
                currentSlot = match;
                currentSlot.onEnter.Invoke();
            }
        }
    }

    [Serializable]
    public class LODSlot
    {
        public float minDistance;
        public float maxDistance;
        public bool infinityMax;

        public UnityEvent onEnter;

        public bool IsWithinRange(float value)
        {
            // The range includes minDistance and excludes maxDistance; infinityMax removes the
            // upper bound.
            return value >= minDistance && (value < maxDistance || infinityMax);
        }
    }
}
