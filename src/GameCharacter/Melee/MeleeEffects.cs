/*
 * Plays the cosmetic side of a melee attack: a slash animation on a tiled-texture object and a
 * camera impulse. Start caches the slash component, the shared camera shake and the player's
 * impulse amplitude option, so Attack needs Start to have run. Attack launches two independent
 * coroutines, each waiting its own delay, so the slash and the impulse can fire in either order.
 */
using System.Collections;
using Assets.Scripts.Application;
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Options;
using Assets.Scripts.Options.Definitions;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Melee
{
    [MonoDoc("Plays various effects on melee attacks")]
    public class MeleeEffects : HorseBehaviour
    {
        public Transform slashEffectObject;
        public FloatOption cameraImpulseAmplitudeOption;
        public float cameraImpulseSpeed;
        public float cameraImpulseDelay;
        
        private AnimateTiledTexture slash;
        private CameraShake cameraShake;
        private Option<float> cameraImpulseAmplitude;

        private void Start()
        {
            cameraImpulseAmplitude = Options.Options.GetOption(cameraImpulseAmplitudeOption);
            slash = slashEffectObject.GetComponent<AnimateTiledTexture>();
            cameraShake = GlobalRequirements.Instance.CameraShake;
        }

        public void Attack(MeleeCharacterProperties attack)
        {
            StartCoroutine(PlaySlash(attack.slashDelay, attack));
            StartCoroutine(CameraImpulse(cameraImpulseDelay, attack.cameraImpulseMultiplier));
        }

        private IEnumerator PlaySlash(float delay, MeleeCharacterProperties attack)
        {
            // A delay of a millisecond or less skips the wait, so the slash is placed and played
            // in the same frame as the Attack call.
            if (delay > 0.001)
            {
                yield return new WaitForSeconds(delay);
            }
            // These are set just before playing so each attack's scale, Euler rotation in degrees
            // and offset replace the previous attack's.
            slash.transform.localScale = attack.slashScale;
            slash.transform.localRotation = Quaternion.Euler(attack.slashRotate);
            slash.transform.localPosition = attack.slashOffset;
            slash.Play(false);
        }

        private IEnumerator CameraImpulse(float delay, float multiplier)
        {
            if (delay >= 0.001)
            {
                yield return new WaitForSeconds(delay);
            }
            // The option's value is read at each impulse, so a change applies from the next
            // attack. For example, an option value of 0.5 and a multiplier of 2 give an amplitude
            // of 1.
            cameraShake.Impulse(cameraImpulseAmplitude.Value * multiplier, cameraImpulseSpeed);
        }
    }
}
