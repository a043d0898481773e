/*
 * Animates the color of shared material instances over time. Start, and any later AddRenderer
 * call, gathers every MaterialSharer under a target, including inactive ones. Each material
 * instance is wrapped in a MaterialHolder that remembers its start color. Trigger restarts the
 * timer. Each Update then samples colorOverTime and blends every material toward colorGoal times
 * multiplier. Once the time passes the curve's last key, every start color is restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    /// <summary>
    /// Allows you to animate the color of every material shared inside of the target GameObjects
    /// </summary>
    [Serializable]
    public class FlashMaterials : InteractionEvent
    {
        public GameObject[] initialTargets;
        
        [Header("Color")]
        public Color colorGoal;
        public float multiplier;
        public AnimationCurve colorOverTime;
        public string shaderColorName;

        private bool flashing;
        private float flashTime;
        
        private float maxTime;
        private List<MaterialHolder> materials;
        private int shaderColorID;

        protected override void Awake()
        {
            shaderColorID = Shader.PropertyToID(shaderColorName);
            materials = new List<MaterialHolder>();
            // The last key's time sets the flash length: keys at 0 and 0.5 give a half-second
            // flash. The curve needs at least one key.
            maxTime = colorOverTime[colorOverTime.length - 1].time;
        }

        void Start()
        {
            foreach (var target in initialTargets)
            {
                AddRenderer(target);
            }
        }

        public void AddRenderer(GameObject target)
        {
            var availableMaterials = target.GetComponentsInChildren<MaterialSharer>(true);
            foreach (MaterialSharer materialSharer in availableMaterials)
            {
                // The goal color is fixed when materials are added, so a later change to colorGoal
                // or multiplier only affects materials added after it.
                var moreMats = materialSharer.GetAllMaterialInstances().Select(m => new MaterialHolder(m, shaderColorID, colorGoal * multiplier));
                materials.AddRange(moreMats);
            }
        }
        
        public void Trigger()
        {
            InvokeEvent(() =>
            {
                flashing = true;
                flashTime = 0;
            });
        }

        private void Update()
        {
            if (!flashing) return;

            // The curve is sampled before the time advances, so the first flashed frame uses the
            // value at time 0.
            float goalAmmount = colorOverTime.Evaluate(flashTime);
            flashTime += Time.deltaTime;

            foreach (MaterialHolder material in materials) material.SetGoalAmmount(goalAmmount);

            if (flashTime > maxTime) End();
        }

        private void End()
        {
            flashing = false;
            foreach (MaterialHolder material in materials) material.Reset();
        }
    }

    class MaterialHolder
    {
        private int colorID;
        private Material material;
        
        private Color startColor;
        private Color colorGoal;
        
        public MaterialHolder(Material material, int colorID, Color colorGoal)
        {
            this.material = material;
            this.colorID = colorID;
            this.colorGoal = colorGoal;
            startColor = material.GetColor(colorID);
        }

        /// <summary>
        /// An amount of 0 keeps the start color and 1 reaches colorGoal. Start (1,0,0), goal
        /// (0,0,2) and 0.5 give (0.5,0,1). Mathf.Lerp clamps the amount, so curve values above 1
        /// act as 1. Alpha becomes 1.
        /// </summary>
        public void SetGoalAmmount(float goalAmmount)
        {
            //Compute new color and assign it
            float r = Mathf.Lerp(startColor.r, colorGoal.r, goalAmmount);
            float g = Mathf.Lerp(startColor.g, colorGoal.g, goalAmmount);
            float b = Mathf.Lerp(startColor.b, colorGoal.b, goalAmmount);
            Color final = new Color(r, g, b);
            material.SetColor(colorID, final);
        }

        public void Reset()
        {
            material.SetColor(colorID, startColor);
        }
    }
}
