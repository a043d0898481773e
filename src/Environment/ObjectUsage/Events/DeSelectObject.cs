/*
 * Game event carrying the object a character has stopped selecting; Tap and Toggle raise it.
 */
using Assets.Scripts.Application.Event;
using UnityEngine;

namespace Assets.Scripts.Environment.ObjectUsage.Events
{
    public class DeSelectObject : GameEvent
    {
        public GameObject Target { get; private set; }

        public DeSelectObject(GameObject target)
        {
            this.Target = target;
        }
    }
}
