/*
 * Holds data only: a SceneReference to a pool, an offset, a delay and a scale, with no behaviour
 * of its own.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.SceneReferences;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Effects
{
    public class SpawnEffect : HorseBehaviour
    {
        public SceneReference SpawnEffectPool;
        public Vector3 Offset;
        public float SpawnEffectDelay = 0.25f;

        public float SpawnEffectScale = 1;
    }
}
