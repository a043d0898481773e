/*
 * Holds one pending alert target for AI to read once per frame. Alert stores a target either
 * directly or, through InvokeEvent, as a strike's cause. CheckAndReset hands the target over and
 * clears it.
 */
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    [MonoDoc("Checked by AI every frame. When alerted, AI should 'wake up' and see the target.")]
    public class AlertAiAction : InteractionEvent
    {
        private GameObject alertTarget;
        private bool checkedThisFrame;

        public void Alert(GameObject target)
        {
            alertTarget = target;
        }
        
        public void Alert(GameCharacter.Vitals.StrikeInfo strike)
        {
            InvokeEvent(() => alertTarget = strike.Cause);
        }

        private void LateUpdate()
        {
            // LateUpdate runs after the frame's Update calls, so clearing the flag here allows
            // exactly one CheckAndReset per frame.
            checkedThisFrame = false;
        }

        public GameObject CheckAndReset()
        {
            if (checkedThisFrame)
            {
                Debug.LogError("EntityAlerter was already checked once this frame", gameObject);
                return null;
            }

            GameObject toReturn = alertTarget;
            checkedThisFrame = true;
            alertTarget = null;
            
            return toReturn;
        }
    }
}
