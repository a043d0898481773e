/*
 * Drives footstep-style audio from the character's measured ground speed. Each frame, Update turns
 * the MotionAnalyzer's local flat speed into a target volume. That volume is zero when midair or
 * before the analyzer has its first sample. Update then toggles the players against minSpeed,
 * eases the current volume toward the target, and shortens the random clip player's step interval
 * as speed rises. Start resolves target and the midair tester that IsMidair reads.
 */
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Application.Logging;
using UnityEngine;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Assets.Scripts.GameCharacter.Effects
{
    [MonoDoc("Mutes audio when midair, adjusts audio to speed.")]
    public class AdjustAudioToMovement : HorseBehaviour
    {
        public float volumeMultiplier;
        public float volumeLerp;

        [Tooltip("Speed the character will be moving under normal circumstances (usually walking)")]
        public float maxExpectedSpeed;

        [Tooltip("Time between steps when moving at the expected speed")]
        public float periodMultiplier = 0.12f;

        [Tooltip("Minimum speed to keep the audioPlayer enabled")]
        public float minSpeed = 0.1f;

        public RandomAudioClipPlayer player;
        public AudioSource unityPlayer;
        [Tooltip("Utility that is used to read current speed")] public MotionAnalyzer motion;

        public GameObject target;

        private MidairTester midairTester;
        private RayMidairTester rayMidairTester;
        private float currentVolume;

        private void Start()
        {
            // An unassigned target falls back to this object, so both tester lookups run on it.
            target = target == null ? gameObject : target;

            midairTester = target.GetComponent<MidairTester>();
            rayMidairTester = target.GetComponent<RayMidairTester>();

            if (midairTester == null && rayMidairTester == null)
            {
                Logger.Error("Either MidairTester or RayMidairTester must be on this gameobject: " + name);
            }
        }

        private void Update()
        {
            // The target volume is speed as a fraction of maxExpectedSpeed, so moving at the
            // expected speed gives 1; e.g. 1.5 units per second against 3 gives 0.5.
            float targetVolume = (IsMidair() || !motion.PredictionsReady) 
                ? 0 
                : motion.Local.AverageFlatMovePerSecond.magnitude / maxExpectedSpeed;

            // The on/off test uses the raw ratio, before volumeMultiplier is applied.
            SetActive(targetVolume > minSpeed);
            // MoveTowards changes the volume by at most volumeLerp per second, so it ramps instead
            // of jumping.
            currentVolume = Mathf.MoveTowards(currentVolume, targetVolume * volumeMultiplier, volumeLerp * Time.deltaTime);

            SetVolume(currentVolume);

            if (player != null)
            {
                float speed = targetVolume;
                // The interval is periodMultiplier divided by the speed ratio: ratio 2 with 0.12
                // gives 0.06 s. Ratios below 1, including zero (which divides to infinity), are
                // capped at periodMultiplier by the next line.
                float secondsInterval = periodMultiplier * 1 / speed;
                secondsInterval = Mathf.Min(secondsInterval, periodMultiplier);

                player.afterSecondsInterval = secondsInterval;
            }
        }

        private bool IsMidair()
        {
            // The ray tester takes precedence when both testers are present.
            if (rayMidairTester != null)
                return rayMidairTester.IsMidair;

            return midairTester.IsMidair;
        }

        private void SetVolume(float volume)
        {
            if (player != null)
                player.settings.Volume = volume;

            if (unityPlayer != null)
                unityPlayer.volume = volume;
        }

        private void SetActive(bool active)
        {
            if (player != null)
                player.enable = active;

            if (unityPlayer != null)
                unityPlayer.enabled = active;
        }
    }
}
