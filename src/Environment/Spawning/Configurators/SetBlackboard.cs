/*
 * Offers an inspector slot for a flow script and joins spawn configuration through the
 * SpawnConfigurator interface.
 */
using FlowCanvas;
using UnityEngine;
using HorseLibs = Assets.Scripts.HorseLibs;

namespace Assets.Scripts.Environment.Spawning.Configurators {
    public class SetBlackboard : HorseLibs.HorseBehaviour, SpawnConfigurator {
        [SerializeField] private FlowScript overrideAI;

        public void Setup(GameObject target) {
        }
    }
}
