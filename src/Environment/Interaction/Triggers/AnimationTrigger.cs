using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction.Triggers
{
    /// <summary>
    /// Allows UnityEvents to be triggered by the Unity animation system.
    /// Common Unity, get your shit together...
    /// </summary>
    [MonoDoc("Allows UnityEvents to be triggered by the Unity animation system. Common Unity, get your shit together...")] 
    public class AnimationTrigger : HorseBehaviour
    {
        public UnityEvent[] events;
        /// <summary>
        /// actionID indexes straight into events and must be within the array set in the inspector.
        /// </summary>
        public void Execute(int actionID) => events[actionID].Invoke();
    }
}
