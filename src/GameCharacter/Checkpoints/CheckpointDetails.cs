/*
 * Plain data for one checkpoint: its order index and the position and rotation it records, stored
 * by CheckpointSystem as JSON.
 */
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Checkpoints
{
    public class CheckpointDetails
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public int Index;

        public CheckpointDetails(int index, Vector3 position, Quaternion rotation)
        {
            Index = index;
            Position = position;
            Rotation = rotation;
        }
    }
}
