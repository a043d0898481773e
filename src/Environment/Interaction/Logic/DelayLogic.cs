/*
 * Waits time seconds after each trigger and then invokes events. Each trigger starts its own wait,
 * so triggers overlap rather than restart one another.
 */
using System.Collections;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Assets.Scripts.Environment.Interaction.Logic
{
    [MonoDoc("This logic will wait x time before passing along an event")]
    public class DelayLogic : InteractionEvent
    {
        public float time;
        public bool useSurrogateCoroutine;
        public UnityEvent events;

        public void Trigger()
        {
            if (!isActiveAndEnabled) return;
            
            // The surrogate option starts the coroutine through CoroutineCreator rather than on
            // this component.
            if (useSurrogateCoroutine) CoroutineCreator.CreateCoroutine(Delay());
            else StartCoroutine(Delay());
        }

        private IEnumerator Delay()
        {
            yield return new WaitForSeconds(time);
            events.Invoke();
        }
    }
}
