/*
 * Empty component that adds no members to HorseBehaviour.
 */
using UnityEngine;
using Assets.Scripts.HorseLibs;
namespace Assets.Scripts.GameCharacter.Checkpoints
{
    public class CheckpointPlayer : HorseBehaviour
    {
    }
}
