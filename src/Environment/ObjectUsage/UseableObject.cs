/*
 * Lets a character select, deselect and use this object, animating an optional aura with curves
 * handed in by the user. Start reads the aura's materials and their original alphas, then hides
 * the aura. Select, DeSelect and Use each pick a curve, set its time range and direction, and fire
 * the matching inspector event. Update steps the time each frame, applies the curve to the aura,
 * and stops at either end. Reaching the end of the usage curve fires onUseCompleted and hides the
 * aura.
 */
using System;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Player.Mechanics;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.ObjectUsage
{
    [MonoDoc(
        "Objects that can be used by characters. " +
        "This script manages selection, deselection, and usage (activation) of itself"
    )]
    [SelectionBase]
    public sealed class UseableObject : HorseBehaviour
    {
        public UseageTypeName useageType;
        public Transform aura;
        public string[] shaderColours;
        public string useVerb = "to Activate";
        public UseableEvents events;
        private UsageCurves selectionCurve;
        private UsageCurves usageCurve;
        /// <summary>
        /// The curve Update is playing; it is either selectionCurve or usageCurve.
        /// </summary>
        private UsageCurves currentCurve;
        private float currentTime;
        private float maxTime;
        private float minTime;
        /// <summary>
        /// A value of 1 plays the current curve forward, -1 plays it backward, and 0 stops Update
        /// from stepping.
        /// </summary>
        private int timeMode;
        private Material[] auraMaterials;
        /// <summary>
        /// The original alpha of each aura material and shader colour, read once in Start so curves
        /// always scale from the starting value and not from an already faded one.
        /// </summary>
        private float[][] normalAlphas;
        /// <summary>
        /// Passed to onUseCompleted; only Use sets it.
        /// </summary>
        private GameObject currentCharacter;

        private void Start()
        {
            if(aura)
            {
                // Reading .material gives each renderer its own material instance, so fading here
                // affects only this aura.
                auraMaterials = aura.GetComponentsInChildren<MeshRenderer>()
                    .Select(meshRenderer => meshRenderer.material)
                    .ToArray();

                normalAlphas = new float[auraMaterials.Length][];
                for(int m = 0; m < auraMaterials.Length; m++)
                {
                    Material material = auraMaterials[m];
                    float[] materialAlphas = normalAlphas[m] = new float[shaderColours.Length];
                    for(int s = 0; s < shaderColours.Length; s++)
                    {
                        string shaderColour = shaderColours[s];
                        materialAlphas[s] = material.GetColor(shaderColour).a;
                    }
                }

                // The aura stays hidden until a selection or use shows it.
                SetAura(false);
            }
        }

        public void InstantUse()
        {
            // Routes the use through the ObjectUser found under the global player.
            GlobalRequirements.Instance.Player.GetComponentInChildren<ObjectUser>().AutoUse(this);
        }

        private void Update()
        {
            // There is nothing to animate while stopped or before any curve has been chosen.
            if(timeMode == 0 || currentCurve == null) { return; }
            currentTime += Time.deltaTime * timeMode;
            // The step that crosses an end stops playback, but the curve is still applied at that
            // time below. For example, with a range of 0 to 1, a time of 1.02 stops playback and
            // is still evaluated.
            if(currentTime < minTime || currentTime > maxTime)
            {
                timeMode = 0;
                // Only the usage curve reports completion. A finished selection or deselection
                // leaves the aura shown.
                if(currentCurve == usageCurve)
                {
                    events.onUseCompleted.Invoke(currentCharacter);
                    SetAura(false);
                }
            }

            if(aura)
            {
                // The user's curves are shared by every object, so they are bound to this aura
                // before each step.
                currentCurve.Constructor(aura, auraMaterials, shaderColours, normalAlphas);
                currentCurve.Execute(currentTime);
            }
        }

        /// <summary>
        /// Curves are bound in any case but built on an aura only when one exists; without one,
        /// SetTimes leaves times unset, so a use completes on the next Update.
        /// </summary>
        public void SetCurves(UsageCurves selection, UsageCurves usage)
        {
            selectionCurve = selection;
            usageCurve = usage;
            if(aura)
            {
                selectionCurve.Constructor(aura, auraMaterials, shaderColours, normalAlphas);
                usageCurve.Constructor(aura, auraMaterials, shaderColours, normalAlphas);
            }
        }

        public void Select(GameObject character)
        {
            currentCurve = selectionCurve;
            SetTimes(selectionCurve);
            // Selection plays the selection curve forward from its first key.
            currentTime = minTime;
            timeMode = 1;
            SetAura(true);
            events.onSelect.Invoke(character);
        }

        public void DeSelect(GameObject character)
        {
            currentCurve = selectionCurve;
            SetTimes(selectionCurve);
            // Deselection plays the same curve backward from its last key, undoing the selection
            // look.
            currentTime = maxTime;
            timeMode = -1;
            SetAura(true);
            events.onDeSelect.Invoke(character);
        }

        public void Use(GameObject character)
        {
            // Use plays the usage curve forward; when it finishes, Update fires onUseCompleted.
            currentCurve = usageCurve;
            SetTimes(usageCurve);
            currentTime = minTime;
            timeMode = 1;
            SetAura(true);
            events.onUse.Invoke(character);
            currentCharacter = character;
        }

        private void SetTimes(UsageCurves curve)
        {
            if(aura)
            {
                maxTime = curve.GetMax();
                minTime = curve.GetMin();
            }
        }

        private void SetAura(bool value)
        {
            if(aura)
            {
                aura.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Inspector hooks. Each one receives the character passed to the triggering call, except
    /// onUseCompleted, which receives the character stored by Use.
    /// </summary>
    [Serializable]
    public class UseableEvents
    {
        public UseableObjectTriggerEvent onSelect;
        public UseableObjectTriggerEvent onUse;
        public UseableObjectTriggerEvent onUseCompleted;
        public UseableObjectTriggerEvent onDeSelect;
    }

    /// <summary>
    /// A non-generic subclass, so Unity can serialize the event and show it in the inspector.
    /// </summary>
    [Serializable]
    public class UseableObjectTriggerEvent : UnityEvent<GameObject> { }
}
