/*
 * Invokes events several times in one call, either setCount times or a random number of times. It
 * does nothing while the component is disabled.
 */
using System;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction.Logic
{
    [MonoDoc("This logic will trigger targets x number of times when triggered")]
    public class LoopLogic : InteractionEvent
    {
        public LoopCount countType;
        public int setCount;
        public int minCount;
        public int maxCount;
        public UnityEvent events;

        public void Trigger()
        {
            if (!enabled) return;

            int loops;
            switch (countType)
            {
                case LoopCount.FIXED:
                    loops = setCount;
                    break;
                case LoopCount.RANDOM:
                    // The int overload excludes maxCount: minCount 2 and maxCount 5 give 2, 3 or 4
                    // loops. A count of zero or less invokes nothing.
                    loops = UnityEngine.Random.Range(minCount, maxCount);
                    break;
                default:
                    throw new NotImplementedException();
            }

            for (int i = 0; i < loops; i++) events.Invoke();
        }
    }
}
