/*
 * Trigger volume that reports a respawn point when an object carrying the configured player tag
 * enters it. OnTriggerEnter checks the tag through HorseTagManager and then calls Activate.
 * Activate packs the index and the spawn transform's position and rotation into a
 * CheckpointDetails for OnCheckpoint subscribers. In the editor, Reset and OnValidate create a
 * missing spawn child and a trigger BoxCollider, so a freshly added checkpoint works without
 * setup.
 */
using System;
using Assets.Scripts.GameCharacter.Ragdoll;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.HorseTags;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Checkpoints
{
    public class Checkpoint : HorseBehaviour
    {
        [SerializeField]
        HorseTag playerTag;
        [SerializeField]
        Transform spawn;
        [SerializeField]
        int index;

        #region Events
        public event Action<CheckpointDetails> OnCheckpoint;
        #endregion

        public void Activate()
        {
            // Activate can also be called directly; with no subscribers, no details are built and
            // nothing is raised.
            if (OnCheckpoint != null)
                OnCheckpoint(CreateDetails());
        }

        CheckpointDetails CreateDetails()
        {
            // The spawn transform is read at call time, so moving the spawn child changes what
            // later events report.
            return new CheckpointDetails(index, spawn.position, spawn.rotation);
        }

        void OnTriggerEnter(Collider other)
        {
            // A missing tag is logged and the entry ignored rather than passed to the tag lookup.
            if (playerTag == null)
            {
                Debug.LogError("Player Tag not set on " + name + "!");
                return;
            }

            if (!HorseTagManager.Instance.ObjectHasTag(other.gameObject, playerTag))
                return;

            Activate();
        }

        #region Reset
        // Called when the script is attached to an inactive (or active object) from the component menu,
        // enabling it
        void Reset()
        {
            OnValidate();
        }

        protected override void OnValidate()
        {
            if (spawn == null)
            {
                spawn = new GameObject("Spawn Position").transform;
                spawn.SetParent(transform);
                // The new spawn sits 2 units along the checkpoint's forward axis, e.g. a
                // checkpoint at (0,0,0) facing +Z gets a spawn at (0,0,2).
                spawn.position = transform.position + transform.forward * 2f;
                spawn.localRotation = Quaternion.identity;
            }

            // A collider is added only when none exists; an existing collider of any type is kept
            // unchanged.
            if (GetComponent<Collider>() == null)
            {
                var c = gameObject.AddComponent<BoxCollider>();
                c.size = new Vector3(5f, 5f, 5f);
                c.isTrigger = true;
            }
        }
        #endregion
    }
}
