using Assets.Scripts.Utilities.Pool;
using FlowCanvas.Macros;
using System.Collections.Generic;

namespace Assets.Scripts.Environment.Spawning.Configurators {
    /// <summary>
    /// One pre-built set of AI macros; free while Polable is null or no longer active.
    /// </summary>
    public class AIInstance {
        private Poolable holder;

        public List<MacroNodeWrapper> Macros { get; } = new List<MacroNodeWrapper>();

        /// <summary>
        /// Null once the holder's graph has dropped the macros (a PoolableFlowScript does on its
        /// return to the pool), so a recycled holder does not keep the set.
        /// </summary>
        public Poolable Polable {
            get => Macros.Count > 0 && Macros[0].graph?.allNodes.Contains(Macros[0]) != true ? null : holder;
            set => holder = value;
        }
    }
}
