/*
 * Game event carrying the object a character has just selected; Tap and Toggle raise it.
 */
using Assets.Scripts.Application.Event;
using UnityEngine;

namespace Assets.Scripts.Environment.ObjectUsage.Events
{
    public class SelectObject : GameEvent
    {
        public GameObject Target { get; private set; }

        public SelectObject(GameObject target)
        {
            this.Target = target;
        }
    }
}
