using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    /// <summary>Allows you to invoke an event on the Start method</summary>
    public class StartAction : InteractionEvent
    {
        public UnityEvent onStart;
        public UnityEvent onAwake;

        protected override void Awake()
        {
            // Awake does not call base.Awake.
            InvokeEvent(onAwake.Invoke);
        }

        private void Start()
        {
            InvokeEvent(onStart.Invoke);
        }
    }
}
