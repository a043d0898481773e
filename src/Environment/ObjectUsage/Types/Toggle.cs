/*
 * Usage type in which the first interaction picks an object up and holds it, and the second drops
 * it. While holding, selections are ignored and deselections keep the object. The user also
 * refuses new objects and refuses to be destroyed, so the held object stays current until it is
 * dropped.
 */
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Player.Mechanics;
using Events = Assets.Scripts.Environment.ObjectUsage.Events;

namespace Assets.Scripts.Environment.ObjectUsage.Types
{
    public class Toggle : UseageType
    {
        /// <summary>
        /// True from the first interaction until the second; every override checks it.
        /// </summary>
        private bool holding;

        public Toggle(ObjectUser properties) : base(properties) { }

        public override bool ReadyToDestroy()
        {
            // Adds a condition to the base checks: a held object blocks destruction.
            return !holding && base.ReadyToDestroy();
        }

        protected override void Select()
        {
            // While holding, no selection clip, message or event is produced.
            if(holding)
            {
                return;
            }
            CurrentUseableObject.Select(properties.characterObject);
            PlayClip(properties.selectClip);
            properties.messageObject.SetActive(true);
            EventManager.Trigger(
                new Events.SelectObject(CurrentUseableObject.gameObject),
                context: properties.characterObject
            );
        }

        protected override void DeSelect()
        {
            // A deselect while holding leaves the object held. Because ReadyForNewObject is then
            // false, DoDeSelect also keeps it as the current object.
            if(!holding)
            {
                Drop();
            }
        }

        /// <summary>
        /// Shared by deselect and the dropping interaction. It leaves CurrentUseableObject set, and
        /// the clearing is left to DoDeSelect.
        /// </summary>
        private void Drop()
        {
            CurrentUseableObject.DeSelect(properties.characterObject);
            properties.messageObject.SetActive(false);
            EventManager.Trigger(
                new Events.DeSelectObject(CurrentUseableObject.gameObject),
                context: properties.characterObject
            );
        }

        protected override void Interact()
        {
            var character = properties.characterObject;
            // The use event fires on both the pick-up interaction and the drop interaction.
            EventManager.Trigger(
                new Events.UseObject(character, CurrentUseableObject.gameObject),
                context: character
            );

            if(holding)
            {
                holding = false;
                Drop();
                // After a drop, the reselect timer may select the same object again once the delay
                // has passed.
                StartReSelectTimer();
            }
            else
            {
                holding = true;
                // Picking up restarts the selection animation and hides the prompt, with no
                // selection clip or event.
                CurrentUseableObject.Select(properties.characterObject);
                properties.messageObject.SetActive(false);
            }
        }

        public override bool ReadyForNewObject()
        {
            return !holding;
        }
    }
}
