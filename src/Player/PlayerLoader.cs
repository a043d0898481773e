using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;
using Assets.Scripts.GameCharacter.Checkpoints;
using Assets.Scripts.GameCharacter.Vitals;

namespace Assets.Scripts.Player
{
    [MonoDoc("Loaded a player character into the scene")]
    public class PlayerLoader : HorseBehaviour
    {
        /// <summary>
        /// Prefab representing the player
        /// </summary>
        [SerializeField]
        private GameObject prefab;

        /// <summary>
        /// Checkpoint system containing player spawning
        /// </summary>
        [SerializeField]
        private CheckpointSystem checkpoints;

        /// <summary>
        /// Spawns in Awake so the player exists before other objects' Start runs.
        /// </summary>
        protected override void Awake()
        {
            CheckpointDetails spawnDetails = GetSpawnDetails();

            GameObject player = Instantiate(prefab, spawnDetails.Position, Quaternion.identity);

            // Only the child Character takes the checkpoint rotation; the root is spawned
            // unrotated.
            Character character = player.GetComponentInChildren<Character>();
            character.transform.rotation = spawnDetails.Rotation;
        }

        /// <summary>
        /// Get the position of a player spawn using checkpoint rules
        /// </summary>
        private CheckpointDetails GetSpawnDetails()
        {
            //Bad check point system reference, use this PlayerLoader's position
            if (checkpoints == null || checkpoints.CurrentCheckpoint == null)
            {
                // Fallback spawn uses this loader's own transform.
                return new CheckpointDetails(0, transform.position, transform.rotation);
            }

            return checkpoints.CurrentCheckpoint;
        }
    }
}
