/*
 * Usage type in which one interaction uses the selected object and then, after a delay, selects it
 * again. Select and DeSelect drive the object's aura animation, play the user's clips, show or
 * hide the message object, and broadcast events with the character as context. Interact uses the
 * object, hides the message, and starts the reselect timer.
 */
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Player.Mechanics;
using UnityEngine;
using Events = Assets.Scripts.Environment.ObjectUsage.Events;

namespace Assets.Scripts.Environment.ObjectUsage.Types
{
    public class Tap : UseageType
    {
        public Tap(ObjectUser properties) : base(properties) { }

        protected override void Select()
        {
            CurrentUseableObject.Select(properties.characterObject);
            PlayClip(properties.selectClip);
            this.properties.messageObject.SetActive(true);
            EventManager.Trigger(
                new Events.SelectObject(CurrentUseableObject.gameObject),
                context: properties.characterObject
            );
        }

        protected override void DeSelect()
        {
            CurrentUseableObject.DeSelect(properties.characterObject);
            PlayClip(properties.deSelectClip);
            EventManager.Trigger(
                new Events.DeSelectObject(CurrentUseableObject.gameObject),
                context: properties.characterObject
            );
            // Deselecting hides the message and forgets the object, so a later Interact returns
            // early at its null guard.
            Reset();
            CurrentUseableObject = null;
        }

        protected override void Interact()
        {
            // After a deselect has cleared the object, there is nothing to use.
            if(CurrentUseableObject == null) { return; }
            GameObject character = properties.characterObject;
            CurrentUseableObject.Use(character);
            Reset();
            // The timer selects this same object again after the delay, unless DoDeSelect marks it
            // exited in the meantime.
            StartReSelectTimer();
            EventManager.Trigger(
                new Events.UseObject(character, CurrentUseableObject.gameObject),
                context: character
            );
        }

        private void Reset()
        {
            properties.messageObject.SetActive(false);
        }
    }
}
