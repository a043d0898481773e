/*
 * Holds the tunable data for one melee attack as an asset made from the Data/Melee Attack menu,
 * split into a weapon half and a character half. MeleeSystem reads the character half to fire the
 * character's animation trigger, slash effect and camera impulse, apply a velocity freeze, and
 * judge combo and lockout timings. The whole asset goes to the weapon, and the weapon half
 * supplies the clip and delay that MeleeSystem plays.
 */
using Assets.Scripts.Inspector;
using Assets.Scripts.Inspector.Properties;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.GameCharacter.Melee
{
    [CreateAssetMenu(menuName = "Data/Melee Attack")]
    public class MeleeAttackProperties : ScriptableObject
    {
        public MeleeWeaponProperties weapon;
        public MeleeCharacterProperties character;
    }

    [System.Serializable]
    public class MeleeWeaponProperties
    {
        [Tooltip("Action to be executed by the weapon")]
        public string mecanim;
        [Tooltip("Set weapon follow lerp speed to infinity for this attack, removing any smoothing")]
        public bool infiniteWeaponFollow;
        public AudioClip clip;
        public float clipDelay;
        public float knockback;
        public float stun;
        [Tooltip("Weapon collision will be active in this window of time")]
        public MinMaxSlider strikeWindow = new MinMaxSlider(.2f, .8f, 0, 10);
    }

    [System.Serializable]
    public class MeleeCharacterProperties
    {
        /// <summary>
        /// MeleeSystem measures this from the moment the attack's animation trigger is consumed,
        /// not from the press. ComboOpen stays true only while less than this has elapsed.
        /// FormerlySerializedAs keeps values saved under the old field name.
        /// </summary>
        [Tooltip("Maximum time between this attack and the next to allow combo progression")]
        [FormerlySerializedAs("timeToContinueCombo")]
        public float maximumTimeToContinue;
        /// <summary>
        /// Measured from the same moment. A press at or before this much time restarts the combo at
        /// the first attack, so the window is exclusive at this end.
        /// </summary>
        [Tooltip("Minimum time between this attack and the next to allow combo progression")]
        public float minimumTimeToContinue;
        /// <summary>
        /// Passed to Animator.SetTrigger. An empty string skips both the trigger and the wait for
        /// it, so the attack's timings start at once.
        /// </summary>
        [Tooltip("Action to be executed by the character")]
        public string mecanim;
        [Tooltip("Slash animation effect will play this long after the attack starts")]
        public float slashDelay;
        [Tooltip("Scale the slash animation")]
        public Vector3 slashScale;
        [Tooltip("Rotate the slash animation")]
        public Vector3 slashRotate;
        public Vector3 slashOffset;
        [Tooltip("Increase how much the camera pulses when the attack starts")]
        public float cameraImpulseMultiplier;
        public int damage;
        /// <summary>
        /// Used for both the velocity and the rotation speed multipliers of PhysicalEffects. Both
        /// return to 1 after freezeDuration.
        /// </summary>
        [Tooltip("Player will have their velocity multiplied by this after the attack")]
        public float freezeMultiply;
        [Tooltip("Determines how long the player velocity will be affected by the multiplier")]
        public float freezeDuration;
        /// <summary>
        /// MeleeSystem turns this into soonestAttackTime, and Attack() ignores all input before
        /// that time.
        /// </summary>
        [Tooltip("Determines how long after this attack finishes that the player can once again use melee attacks.  This starts counting down after freeze duration finishes.")]
        public float swordAttackDisableDuration;
    }

}
