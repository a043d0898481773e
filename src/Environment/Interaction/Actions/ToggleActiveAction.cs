using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    /// <summary>Either enables or disables the target behaviour (or the gameObject this is attached to)</summary>
    public class ToggleActiveAction : InteractionEvent
    {
        [SerializeField] private Behaviour behaviourTarget;
        
        public void Trigger()
        {
            InvokeEvent(() =>
            {
                if (behaviourTarget != null)
                {
                    behaviourTarget.enabled = !behaviourTarget.enabled;
                }
                else 
                {
                    gameObject.SetActive(!gameObject.activeSelf);
                }
            });
        }
    }
}
