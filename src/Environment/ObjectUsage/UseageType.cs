/*
 * Base for the ways a character can use an object; it owns the current object and a reselect
 * timer. Callers go through DoSelect, DoDeSelect and DoInteract, which wrap the abstract hooks
 * that subclasses fill in. After a use, subclasses call StartReSelectTimer so that the same object
 * is selected again after a delay, unless it was exited. ReadyToDestroy and ReadyForNewObject tell
 * the owner whether this instance can be discarded or given a new object. The extension class maps
 * a UseageTypeName to its implementation.
 */
using System.Collections;
using Assets.Scripts.Application;
using Assets.Scripts.Player.Mechanics;
using UnityEngine;

namespace Assets.Scripts.Environment.ObjectUsage
{
    public abstract class UseageType
    {
        /// <summary>
        /// The owning user. It supplies the character, clips, curves, message object and delay, and
        /// it runs the timer coroutine.
        /// </summary>
        protected ObjectUser properties;
        public UseableObject CurrentUseableObject { get; protected set; }
        /// <summary>
        /// Set on deselect, so a pending timer will not reselect an object that was left during the
        /// delay.
        /// </summary>
        private bool exited;
        /// <summary>
        /// True while the reselect delay is running; it keeps ReadyToDestroy false.
        /// </summary>
        private bool reselecting;

        protected UseageType(ObjectUser properties)
        {
            this.properties = properties;
        }

        protected abstract void Select();

        protected abstract void DeSelect();

        protected abstract void Interact();

        public void DoSelect(UseableObject useableObject)
        {
            this.CurrentUseableObject = useableObject;
            // The user's curves are bound to the object before the subclass's Select starts
            // animating them.
            CurrentUseableObject.SetCurves(properties.selectionCurve, properties.usageCurve);
            Select();
        }

        public void DoDeSelect()
        {
            this.DeSelect();
            this.exited = true;
            // Types that keep hold of their object, such as Toggle while holding, stay attached to
            // it here.
            if(ReadyForNewObject()) CurrentUseableObject = null;
        }

        public void DoInteract()
        {
            this.Interact();
        }

        protected void PlayClip(AudioClip clip)
        {
            if(clip != null)
            {
                GlobalRequirements.Instance.AudioManager.PlayClip2D(clip, properties.clipProps);
            }
        }

        protected void StartReSelectTimer()
        {
            properties.StartCoroutine(ReSelectTimer());
        }

        private IEnumerator ReSelectTimer()
        {
            // Clearing exited at the start means only a deselect during the delay cancels the
            // reselect.
            this.exited = false;
            this.reselecting = true;
            yield return new WaitForSeconds(properties.reSelectDelay);
            this.reselecting = false;
            // Unity's bool conversion is also false for a destroyed object, so a destroyed or
            // inactive object is not reselected.
            if(!exited && CurrentUseableObject && CurrentUseableObject.gameObject.activeInHierarchy)
            {
                DoSelect(CurrentUseableObject);
            }
        }

        public virtual bool ReadyToDestroy()
        {
            // Ready once no active object remains and no reselect is pending.
            return
                (this.CurrentUseableObject == null ||
                    !this.CurrentUseableObject.gameObject.activeInHierarchy) &&
                !this.reselecting;
        }

        public virtual bool ReadyForNewObject()
        {
            return true;
        }
    }

    public static class UseageTypeNameExtensions
    {
        public static UseageType GetUseageType(this UseageTypeName name, ObjectUser properties)
        {
            switch(name)
            {
                case UseageTypeName.TAP:
                    return new Types.Tap(properties);
                case UseageTypeName.TOGGLE:
                    return new Types.Toggle(properties);
                case UseageTypeName.AUTO_USE:
                    return new Types.AutoUse(properties);
            }

            // Any name without a case above throws.
            throw new System.NotImplementedException();
        }
    }
}
