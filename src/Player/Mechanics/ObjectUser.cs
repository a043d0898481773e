/*
 * Lets the player select and use objects by entering their trigger colliders. Entering a trigger
 * makes or reuses a UseageType logic object from the UseableObject, shows a prompt and a line to
 * the object, and selects it. Leaving that same collider clears the prompt and deselects, and Use
 * forwards interaction to the current logic. AutoUse selects through a separate logic instance
 * that is not stored.
 */
using Assets.Scripts.Effects;
using Assets.Scripts.Environment.ObjectUsage;
using Assets.Scripts.GameAudio;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Player.Mechanics
{
    [MonoDoc("Allows the player to interact with usable objects such as switches and doors")]
    [PublicAPI]
    public class ObjectUser : HorseBehaviour
    {
        [Tooltip("Message to show the user when near a usable object")]
        [NearObsolete("Function will be replaced by uGUI system")]
        public GameObject messageObject;
        
        public Text usageText;
        public LineLinker lineLinker;
        public Transform lineStart;
        [Tooltip("Used to call GameEvents")]
        public GameObject characterObject;

        public string button;

        public AProps clipProps;

        public AudioClip selectClip;
        public AudioClip deSelectClip;
        [Tooltip("Time after using an object that the object can be re-selected")] public float reSelectDelay;

        public UsageCurves selectionCurve;
        public UsageCurves usageCurve;

        private UseageType useageLogic;
        /// <summary>
        /// The collider last selected; exits from any other trigger are ignored.
        /// </summary>
        private Collider curentObject;

        public void Use()
        {
            if (useageLogic == null)
            {
                return;
            }

            // Once the logic reports ReadyToDestroy, Use does nothing until a later trigger enter
            // replaces it.
            if (useageLogic.ReadyToDestroy()) return;
            
            useageLogic.DoInteract();
        }

        private void OnTriggerEnter(Collider c)
        {
            var useable = c.GetComponent<UseableObject>();
            if (useable == null)
            {
                // Every collider entering this trigger must carry a UseableObject, otherwise an
                // exception is thrown.
                throw new MissingComponentException("No UseableObject component found on " + c.name);
            }
            
            //Check to ungerstand Logic state
            if (useageLogic == null || useageLogic.ReadyToDestroy())
            {
                // An existing, unfinished logic object is kept even when a different object is
                // entered.
                useageLogic = useable.useageType.GetUseageType(this);
            }

            if (!useageLogic.ReadyForNewObject())
            {
                return;
            }

            usageText.text = "Press F " + useable.useVerb;

            // Positions are passed as lambdas so the line follows both ends as they move.
            lineLinker.Link(() => lineStart.position, () => useable.transform.position);

            useageLogic.DoSelect(useable);

            curentObject = c;
        }

        public void AutoUse(UseableObject useable)
        {
            // The logic made here is not assigned to useageLogic, so Use and OnTriggerExit do not
            // act on it.
            useable.useageType.GetUseageType(this).DoSelect(useable);
        }

        private void OnTriggerExit(Collider c)
        {
            if (useageLogic == null) return;

            if (useageLogic.ReadyToDestroy()) return;

            if (curentObject != c) return; // don't trigger leaves for objects that have already gone

            usageText.text = "";
            useageLogic.DoDeSelect();
        }
    }
}
