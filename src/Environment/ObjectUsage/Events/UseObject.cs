/*
 * Game event naming both the character that used an object and the object it used.
 */
using Assets.Scripts.Application.Event;
using UnityEngine;

namespace Assets.Scripts.Environment.ObjectUsage.Events
{
    public class UseObject : GameEvent
    {
        public GameObject Target { get; private set; }
        public GameObject Character { get; private set; }

        /// <summary>
        /// The character is also handed to the GameEvent base constructor.
        /// </summary>
        public UseObject(GameObject character, GameObject target) : base(character)
        {
            this.Character = character;
            this.Target = target;
        }
    }
}
