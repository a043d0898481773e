/*
 * Counts incoming triggers and invokes events once countToSend is reached. The reset mode then
 * decides whether it stops, counts again from zero, or fires on every later trigger.
 */
using System;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction.Logic
{
    [MonoDoc("This logic must recieve x number of events before passing one on")]
    public class CountLogic : InteractionEvent
    {
        public int countToSend;
        public ResetMode mode;
        public UnityEvent events;

        private int count;

        public void Trigger()
        {
            count++;
            // With countToSend 3, SEND_EVERY_TIME sends on triggers 3, 4, 5 and onward, while
            // RESET_TO_ZERO sends on 3, 6 and 9. The count keeps rising even while the component
            // is disabled.
            if (count >= countToSend) DoSend();
        }

        private void DoSend()
        {
            if (!enabled) return;
            events.Invoke();
            
            switch (mode)
            {
                case ResetMode.NEVER_SEND_AGAIN:
                    enabled = false;
                    break;
                case ResetMode.RESET_TO_ZERO:
                    count = 0;
                    break;
                case ResetMode.SEND_EVERY_TIME:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
