/*
 * Sends one "SpellUsage" analytics event for each spell the character's magic holds. The event
 * sums up casts, damage, distinct targets, time in use, and the waves when the spell was
 * subscribed and reported. Each spell gets its own record when it is subscribed, either in Awake
 * or later through the magic's spell-load event. Strike and cast callbacks update that record. The
 * report goes out when the spell is destroyed or when this component is destroyed, whichever comes
 * first.
 */
using System.Collections.Generic;
using Assets.Scripts.Environment.Spawning;
using Assets.Scripts.Environment.Spawning.SpawnSystems.Waves;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCharacter.CharacterMagic;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Building;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;
using UnityEngine.Analytics;

namespace Assets.Scripts.Player
{
    public class SpellAnalytics : HorseBehaviour
    {
        [CompRef]
        private Magic magic;

        protected override void Awake()
        {
            base.Awake();

            // Spells present at Awake are subscribed here; later ones come through OnSpellLoad.
            if (magic.Spells != null)
            {
                foreach (Spell spell in magic.Spells)
                {
                    SubscribeToSpell(spell);
                }
            }

            magic.OnSpellLoad += SubscribeToSpell;
        }

        void SubscribeToSpell(Spell spell)
        {
            WaveSpawner waves = FindObjectOfType<WaveSpawner>();

            // Secondary is stored as the text "null" when there is no secondary element. StartWave
            // is 0 when no wave spawner exists.
            SpellAnalytic analytic = new SpellAnalytic
            {
                Primary = spell.Definition.PrimaryElement.elementName,
                Secondary = spell.Definition.SecondaryElement == null ? "null" : spell.Definition.SecondaryElement.elementName,
                StartTime = Time.time,
                StartWave = waves != null ? waves.LatestIndex : 0,
            };

            // Each closure captures only this spell's record, so totals stay separate per spell.
            spell.Primary.subSpell.OnStrike += (info, character) =>
            {
                analytic.DamageDealt += info.Damage;
                analytic.UniqueEnemiesHit.Add(character);
            };

            spell.OnCast += () => analytic.Uses += 1;

            void Report()
            {
                LogSpellAnalytic(analytic);
            }

            // Both destruction paths call Report, and the Fired check in LogSpellAnalytic keeps
            // this to one event per spell.
            OnDestroyed += Report;
            spell.OnDestroy += Report;
        }

        void LogSpellAnalytic(SpellAnalytic analytic)
        {
            // Spells that were never cast send nothing, and a record that was already reported is
            // skipped.
            if (analytic.Uses == 0 || analytic.Fired)
                return;

            WaveSpawner waves = FindObjectOfType<WaveSpawner>();

            // The record is flagged before sending, so the other destruction callback finds it
            // already fired.
            analytic.Fired = true;

            string eventName = "SpellUsage";

            Dictionary<string, object> dimensions = new Dictionary<string, object>()
            {
                { "Primary", analytic.Primary },
                { "Secondary", analytic.Secondary },
                { "Uses", analytic.Uses },
                { "TimeUsed", Time.time - analytic.StartTime },
                { "DamageDealt", analytic.DamageDealt },
                { "UniqueEnemiesHit", analytic.UniqueEnemiesHit.Count },
                { "DamagePerEnemy", analytic.UniqueEnemiesHit.Count > 0 ? analytic.DamageDealt / analytic.UniqueEnemiesHit.Count : 0 },
                { "WaveCreated", analytic.StartWave },
                { "WaveDestroyed", waves == null ? 0 : waves.LatestIndex },
            };

            Analytics.CustomEvent(eventName, dimensions);
        }

        private event System.Action OnDestroyed;

        private class SpellAnalytic
        {
            public string Primary;

            public string Secondary;

            public float StartTime;

            public int Uses;

            public float DamageDealt;

            public HashSet<ICharacter> UniqueEnemiesHit = new HashSet<ICharacter>();

            public int StartWave;

            public bool Fired;
        }

        private void OnDestroy()
        {
            OnDestroyed.Fire();
        }
    }
}   
