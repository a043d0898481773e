/*
 * Shows a profile's name and description on a canvas group, swapping profiles with a two-phase
 * animation. LoadProfile runs a sequence that first plays transitionAway against the profile now
 * on screen, then transitionBack against the new one, and only then records the new profile as
 * current. Each frame, a curve value drives both the group's alpha and how many leading characters
 * of each text are visible.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Player.Saving;
using Assets.Scripts.Utilities.Extensions;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Player.CharacterSelection
{
    [RequireComponent(typeof(CanvasGroup))]
    public class CharacterTextPreview : HorseBehaviour
    {
        public Text nameText;
        public Text descriptionText;

        public AnimationCurve transitionAway;
        public AnimationCurve transitionBack;

        private CanvasGroup group;
        /// <summary>
        /// Profile now on screen. It is null before the first load, so the first away phase keeps
        /// the panel hidden and blank.
        /// </summary>
        private PlayerProfile currentProfile;

        protected override void Awake()
        {
            group = GetComponent<CanvasGroup>();
        }

        public void LoadProfile(PlayerProfile profile)
        {
            StartCoroutine(TransitionSequence(profile));
        }

        private IEnumerator TransitionSequence(PlayerProfile profile)
        {
            yield return StartCoroutine(Transition(transitionAway, currentProfile));
            yield return StartCoroutine(Transition(transitionBack, profile));

            currentProfile = profile;
        }

        private IEnumerator Transition(AnimationCurve curve, PlayerProfile newProfile)
        {
            // The duration is the time of the curve's last key. The loop adds frame time until it
            // reaches that point.
            var totalTime = curve[curve.length - 1].time;
            var time = 0f;
            while (time < totalTime)
            {
                time += Time.deltaTime;
                var progress = curve.Evaluate(time);
                SetProgress(progress, newProfile);

                yield return null;
            }
        }

        private void SetProgress(float progress, PlayerProfile newProfile)
        {
            // A null profile forces alpha to 0 and empties both texts, whatever the progress.
            var show = (newProfile != null);

            group.alpha = show ? progress : 0f;

            var name = show ? newProfile.Name : "";
            var description = show ? newProfile.Description : "";
            SetTextProgress(nameText, name, progress);
            SetTextProgress(descriptionText, description, progress);
        }

        private void SetTextProgress(Text text, string originalText, float progress)
        {
            // Reveals a prefix sized by progress, rounded to the nearest integer. For example, a
            // 10-character name at progress 0.46 gives RoundToInt(4.6) = 5 characters.
            var length = Mathf.RoundToInt(originalText.Length * progress);
            text.text = originalText.Substring(0, length);
        }
    }
}
