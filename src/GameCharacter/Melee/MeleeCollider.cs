/*
 * Defines the contract for components that detect what a melee attack touches. StartAttack begins
 * detection for one attack asset, and GetCollisions returns the gathered hits, each pairing a
 * raycast hit with a direction vector.
 */
using System.Collections.Generic;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Melee
{
    public abstract class MeleeCollider : HorseBehaviour
    {
        public abstract void StartAttack(MeleeAttackProperties attack);
        public abstract List<MeleeCollision> GetCollisions();
    }

    public class MeleeCollision
    {
        public RaycastHit Hit { get; private set; }
        public Vector3 Direction { get; private set; }

        public MeleeCollision(RaycastHit hit, Vector3 direction)
        {
            Hit = hit;
            Direction = direction;
        }
    }
}
