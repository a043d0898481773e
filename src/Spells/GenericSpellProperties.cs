/*
 * Serializable tuning data for sub-spells: stats, damage, pooling, timing, auto-aim, resource
 * costs, audio, visuals and physics, mostly readable through matching read-only properties. New
 * instances take their defaults from ApplyDefaults, and Clone gives a shallow copy.
 * PropertyOverride pairs a secondary element with replacement slots.
 */
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.Spells.Tuples;
using System;
using UnityEngine;

namespace Assets.Scripts.Spells
{
    /// <summary>
    /// Pairs a secondary element with replacement primary and secondary slots; the description is
    /// hidden from the Inspector.
    /// </summary>
    [Serializable]
    public class PropertyOverride
    {
        [HideInInspector]
        public string description;
        public Element secondaryElement;

        public PrimarySlot primaryOverride;
        public SecondarySlot secondaryOverride;
    }

    [Serializable]
    public class GenericSpellProperties
    {
        public SubSpell editorPropertiesFilter;
        public bool isSecondary;

        [HideInInspector]
        public bool expanded;

        public LayerMask layerMask;

        [Header("Stats")]
        public float speed;
        public float range;
        public float stun = 1;
        public Vector2 accuracyAngle;
        public int countPerCast;

        [Header("Damage")]
        public int damage;
        public float knockback = 1;
        /// <summary>
        /// The default curve is a flat 1 from distance 0 to 30.
        /// </summary>
        public AnimationCurve damageOverDistance = AnimationCurve.Linear(0, 1, 30, 1);
        public DamageType[] damageTypes;

        [Header("Child Sub-spell")]
        public int childCastCount = 1;

        [Header("Pool")]
        public float poolSizeMultiplier = 1;
        public float poolUpdateTime = 0.5f;

        [Header("Timing")]
        [Tooltip("Minimum time between casts. This property will be overridden for secondary spells.")]
        public float cooldown;
        public float autoCooldownFactor = 1;
        [Tooltip("Maximum time a spell can be 'held' continuously for. This property will be ignored for secondary spells.")]
        public float maxContinuousTime;

        [Header("Auto-aim")]
        public bool autoAim;
        public float autoAimRadius;
        public LayerMask autoAimMask;

        [Header("Resource to consume")]
        public float beginResourceAmount;
        public float continueResourceAmount;

        [Header("Audio")]
        public ClipTuple castBeginAudio;
        public ClipTuple strikeAudio;

        [Header("Visual")]
        public Color mainColor;
        public float cameraPulse = 1;
        public float visualRecoil = 1;
        
        [Header("Physical")]
        public int ricochets = 3;
        public float scale = 1;

        /// <summary>
        /// ApplyDefaults runs after the field initializers, so its values win wherever both set a
        /// field.
        /// </summary>
        public GenericSpellProperties()
        {
            ApplyDefaults();
        }

        /// <summary>
        /// Only the listed fields are reset; stun, ricochets, scale, damageOverDistance and the
        /// others keep whatever they held. The two masks get their fixed values only here.
        /// </summary>
        public void ApplyDefaults()
        {
            expanded = true;
            layerMask = 1609729;
            childCastCount = 1;
            poolSizeMultiplier = 1f;
            poolUpdateTime = 0.5f;
            autoAimMask = 557056;
            countPerCast = 1;
            knockback = 1;
            autoCooldownFactor = 1;
            cameraPulse = 1;
            visualRecoil = 1;
            mainColor = Color.white;
        }

        public GenericSpellProperties Clone()
        {
            // MemberwiseClone copies value fields such as the LayerMask structs, but reference
            // fields like damageTypes and damageOverDistance stay shared with the source, so
            // editing that array or curve in place affects both copies.
            return (GenericSpellProperties)MemberwiseClone();
        }

        /// <summary>
        /// These read-only mirrors do not guard the fields; Spell writes cooldown and
        /// poolSizeMultiplier directly through the public fields.
        /// </summary>
        public LayerMask LayerMask => layerMask;
        public float Speed => speed;
        public float Range => range;
        public Vector2 AccuracyAngle => accuracyAngle;
        public int CountPerCast => countPerCast;
        public int Damage => damage;
        public float Knockback => knockback;
        public AnimationCurve DamageOverDistance => damageOverDistance;
        public DamageType[] DamageTypes => damageTypes;
        public int ChildCastCount => childCastCount;
        public float PoolSizeMultiplier => poolSizeMultiplier;
        public float PoolUpdateTime => poolUpdateTime;
        public float Cooldown => cooldown;
        public float AutoCooldownFactor => autoCooldownFactor;
        public float MaxContinuousTime => maxContinuousTime;
        public bool AutoAim => autoAim;
        public float AutoAimRadius => autoAimRadius;
        public LayerMask AutoAimMask => autoAimMask;
        public float BeginResourceAmount => beginResourceAmount;
        public float ContinueResourceAmount => continueResourceAmount;
        public ClipTuple CastBeginAudio => castBeginAudio;
        public ClipTuple StrikeAudio => strikeAudio;
        public Color MainColor => mainColor;
        public int Ricochets => ricochets;
        public float Scale => scale;
        public float CameraPulse => cameraPulse;
    }
}
