/*
 * Sends a checkpoint with its index and this object's current position and rotation to the
 * assigned system when Set is called.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Checkpoints
{
    public class CheckpointSetter : HorseBehaviour
    {
        [SerializeField] private int index;
        [SerializeField] private CheckpointSystem system;

        public void Set()
        {
            system.Activate(new CheckpointDetails(index, transform.position, transform.rotation));
        }
    }
}
