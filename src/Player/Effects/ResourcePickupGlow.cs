/*
 * Whenever the configured resource slot reports a positive amount added, shows the parent object,
 * plays the particles and drives the lens flare brightness along flareCurve until the curve's last
 * key time, then hides the parent again. A new pickup during a glow restarts the curve from zero.
 */
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;
using Time = UnityEngine.Time;

namespace Assets.Scripts.Player.Effects
{
    public class ResourcePickupGlow : HorseBehaviour
    {
        [SerializeField] private ConsumableResource resource;
        [SerializeField] private AnimationCurve flareCurve;
        [SerializeField] private LensFlare flare;
        [SerializeField] private ParticleSystem particles;
        [SerializeField] private GameObject parent;

        [CompRef] private ConsumableResourceManager manager;
        
        private bool glowing;
        private float time;
        private float maxTime;

        private void Start()
        {
            manager.GetSlot(resource, false).OnAdded += OnResourceChange;
            maxTime = flareCurve.MaxTime();
        }
        
        private void OnResourceChange(float amount)
        {
            // Amounts of zero or below do not start a glow.
            if (amount > 0)
            {
                Glow();
            }
        }

        private void Glow()
        {
            parent.SetActive(true);
            glowing = true;
            time = 0;
            particles.Play();
        }

        private void Update()
        {
            if (!glowing)
            {
                return;
            }

            flare.brightness = flareCurve.Evaluate(time);

            // Scaled time is used, so the glow stops advancing while Time.timeScale is 0.
            time += Time.deltaTime;
            
            if (time > maxTime)
            {
                parent.SetActive(false);
                glowing = false;
            }
        }
    }
}
