/*
 * Pairs one event listener with its context filters; the event manager treats an empty list as
 * accepting every context.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Application.Event
{
    internal class Listener
    {
        public IEventListener Subject { get; private set; }
        public List<object> Contexts { get; private set; }

        public Listener(IEventListener eventListener, List<object> contexts)
        {
            Subject = eventListener;
            Contexts = contexts;
        }
    }
}
