/*
 * Shows a bar filled to the current share of one consumable resource. It fades the bar in when the
 * resource drops below 99% and hides it when the resource returns to full. It listens to the
 * slot's OnChange from Start until OnDestroy.
 */
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.HorseLibs;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.GameCharacter.Vitals.Visuals
{
    public class FloatingResourceBar : HorseBehaviour
    {
        [SerializeField] ConsumableResourceManager resources = null;
        [SerializeField] Image bar = null;
        [SerializeField] ConsumableResource resourceID = null;
        [SerializeField] CanvasGroup group = null;

        ResourceSlot resource;
        Tweener fade;
        bool showing = false;

        void Start()
        {
            // The bar starts hidden with showing in step, so the first drop starts the fade.
            resource = resources.GetSlot(resourceID);
            resource.OnChange += OnChange;
            group.alpha = 0;
            showing = false;
        }

        /// <summary>
        /// Reports a full resource, which hides the bar.
        /// </summary>
        void OnDisable()
        {
            // With no slot, OnChange returns at once, so nothing happens if Start has not run.
            OnChange(resource == null ? 0f : resource.MaxAmount);
        }

        void OnDestroy()
        {
            if (resource != null)
                resource.OnChange -= OnChange;
        }

        void OnChange(float current)
        {
            if (resource == null)
                return;

            // The fill is the fraction of the maximum: 45 of 50 gives 0.9, which fills the bar to
            // 90% and starts a half-second fade-in if the bar is hidden.
            float percentage = current / resource.MaxAmount;
            bar.fillAmount = percentage;

            if (percentage < 0.99f && !showing)
            {
                fade = group.DOFade(1, duration: 0.5f);
                showing = true;
            }
            // Hides at once, ending a fade-in still running. A value of exactly 0.99 changes
            // neither state.
            if (percentage > 0.99 && showing)
            {
                showing = false;
                fade?.Kill();
                group.alpha = 0;
            }
        }
    }
}
