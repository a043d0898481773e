/*
 * Gives spawned characters their AI by reusing a fixed set of prepared macro bundles rather than
 * building new ones per spawn. Awake hooks the sibling Spawner's OnSpawn and builds aiPoolSize
 * bundles, each holding one macro wrapper per ModuleAdder with that adder's tweakable values
 * copied in. On each spawn, Setup claims a bundle that is unused or whose owner reports inactive,
 * copies this component's tweakable values into the spawned flow script, attaches the bundle's
 * macros and records the new owner.
 */
using Assets.External.ParadoxNotion.FlowCanvas.Framework.Utility;
using Assets.Scripts.Utilities.Pool;
using FlowCanvas.Macros;
using NodeCanvas.Framework;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Environment.Spawning.Configurators {
    public class SetAI : MirroredBlackboard {

        private List<AIInstance> macroPool;

        [SerializeField] private int aiPoolSize = 5;

        private void Awake() {
            GetComponent<Spawner>().OnSpawn += Setup;

            macroPool = new List<AIInstance>();
            for (int i = 0; i < aiPoolSize; i++) {
                macroPool.Add(CreateAI());
            }
        }

        private AIInstance CreateAI() {
            AIInstance instance = new AIInstance();
            foreach (ModuleAdder adder in GetComponents<ModuleAdder>()) {
                MacroNodeWrapper macro = Node.Instantiate<MacroNodeWrapper>();

                macro.macro = adder.Macro;
                CheckInstances(macro);

                Blackboards.CopyTweakableVariables(adder, macro.macro.localBlackboard);
                instance.Macros.Add(macro);
            }

            return instance;
        }

        /// <summary>
        /// Calls CheckInstance on the wrapper first, then recurses depth-first into every nested
        /// macro wrapper among its macro's nodes.
        /// </summary>
        private void CheckInstances(MacroNodeWrapper wrapper) {
            wrapper.CheckInstance();
            foreach (Node node in wrapper.macro.allNodes) {
                if (node is MacroNodeWrapper childWrapper) {
                    CheckInstances(childWrapper);
                }
            }
        }

        private void Setup(GameObject target) {
            PoolableFlowScript script = target.GetComponentInChildren<PoolableFlowScript>();

            // Example: with a pool of 5 and five spawned owners still active, a sixth spawn finds
            // no bundle and gets no macros until one owner reports inactive.
            AIInstance instance = macroPool.FirstOrDefault(m => m.Polable == null || !m.Polable.IsActive());

            if (instance == null) {
                Debug.LogError("No AI found in pool! You should increase the AI pool size of this spawner.", this.gameObject);
                return;
            }

            Blackboards.CopyTweakableVariables(this, script.blackboard);
            foreach (MacroNodeWrapper wrapper in instance.Macros) {
                script.AddMacroInstance(wrapper);
            }
            // Recording the owner's Poolable keeps this bundle claimed for as long as that
            // Poolable reports active.
            instance.Polable = target.GetComponent<Poolable>();
        }
    }
}
