/*
 * Keeps the furthest checkpoint reached and stores it as JSON in PlayerPrefs, loading it lazily on
 * first access. Checkpoints arrive from child Checkpoint components subscribed in Awake or from
 * direct Activate calls. One whose index is not above the current one is ignored. In the editor,
 * drawing gizmos gives every child a Checkpoint component, names them by order and draws the path
 * between them.
 */
using System;
using Assets.Scripts.HorseLibs;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.GameCharacter.Checkpoints
{
    public class CheckpointSystem : HorseBehaviour
    {
        public UnityEvent OnCheckpointReached;
        
        private string Key = "current-checkpoint";
        
        private CheckpointDetails currentCheckpoint;
        private bool loaded = false;
        
        public CheckpointDetails CurrentCheckpoint
        {
            get
            {
                // Reads storage at most once; with no stored key the checkpoint stays null, and
                // later changes to PlayerPrefs are not reread.
                if (!loaded)
                {
                    if (PlayerPrefs.HasKey(Key))
                    {
                        currentCheckpoint = JsonUtility.FromJson<CheckpointDetails>(PlayerPrefs.GetString(Key));
                    }
                    loaded = true;
                }
                return currentCheckpoint;
            }
        }

        protected override void Awake()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                // Every direct child needs a Checkpoint component, since GetComponent returns null
                // without one.
                transform.GetChild(i).GetComponent<Checkpoint>().OnCheckpoint += Activate;
            }
        }

        public void Activate(CheckpointDetails details)
        {
            if (CurrentCheckpoint != null)
            {
                // Only strictly higher indices advance; with checkpoint 3 stored, indices 2 and 3
                // are ignored and 4 is accepted.
                if (details.Index <= CurrentCheckpoint.Index)
                {
                    Debug.LogWarning("Reached old checkpoint, ignoring!");
                    return;
                }
            }

            currentCheckpoint = details;
            // Written to PlayerPrefs immediately on every accepted checkpoint.
            PlayerPrefs.SetString(Key, JsonUtility.ToJson(CurrentCheckpoint));
            Debug.Log("Reached checkpoint " + details.Index + "!");
            OnCheckpointReached.Invoke();
        }

        /// <summary>
        /// Clears memory and storage; the loaded flag stays set, so the cleared state is not
        /// reloaded.
        /// </summary>
        public void Reset()
        {
            currentCheckpoint = null;
            PlayerPrefs.DeleteKey(Key);
        }

        private void OnDrawGizmos()
        {
            if (transform.childCount < 1)
            {
                return;
            }

            Gizmos.color = Color.green;
            Vector3 previous = Vector3.zero;

            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                if (child == null) return;
                if (child.GetComponent<Checkpoint>() == null)
                {
                    // Drawing gizmos in the editor adds any missing Checkpoint component to
                    // children.
                    child.gameObject.AddComponent<Checkpoint>();
                }

                // Children are renamed "Checkpoint 0", "Checkpoint 1" and so on by sibling order.
                string desiredName = "Checkpoint " + i;
                if (child.gameObject.name != desiredName)
                {
                    child.gameObject.name = desiredName;
                }
                
                Vector3 position = child.position;
                Gizmos.DrawSphere(position, 0.5f);
                if (i > 0)
                {
                    // Joins each child to the previous one, so the lines show checkpoints in
                    // sibling order.
                    Gizmos.DrawLine(previous, position);
                }

                previous = position;
            }
        }
    }
}
