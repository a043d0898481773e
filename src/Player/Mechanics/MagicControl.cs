/*
 * Bridges Magic and the rest of the game: it loads spell lists into Magic, and on Magic's cast and
 * end events it shakes the camera and shows the binding's cooldown. Start may run early from
 * CreateSpells, so the started flag keeps the event subscriptions from being added twice.
 */
using System.Collections.Generic;
using Assets.Scripts.Application;
using Assets.Scripts.GameCharacter.CharacterMagic;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Options;
using Assets.Scripts.Options.Definitions;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Building;
using Assets.Scripts.Spells.Tuples;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Player.Mechanics
{
    [MonoDoc("Manages player magic, including spell loading, GUI, and camera.")]
    [RequireComponent(typeof(Magic))]
    [PublicAPI]
    public class MagicControl : HorseBehaviour
    {
        public float speed;

        public FloatOption cameraImpulseAmplitudeOption;

        private Magic magic;
        private bool started;
        private List<SpellTuple> spells;
        private Option<float> cameraImpulseAmplitude;

        private void Start()
        {
            if (started)
            {
                return;
            }

            started = true;

            magic = GetComponent<Magic>();
            magic.OnSpellCast += SpellCast;
            magic.OnSpellEnded += SpellEnded;

            cameraImpulseAmplitude = Options.Options.GetOption<float>(cameraImpulseAmplitudeOption);
        }

        private void SpellCast(Spell spell, SpellBinding binding)
        {
            if (spell == null)
            {
                return;
            }

            // Shake strength is the primary sub-spell's cameraPulse scaled by the player option,
            // then negated; a cameraPulse of 2 with an option of 0.5 gives Impulse(-1, speed).
            var cameraPulseAmplitude = spell.Primary.subSpell.properties.cameraPulse * cameraImpulseAmplitude.Value;
            GlobalRequirements.Instance.CameraShake.Impulse(-cameraPulseAmplitude, speed);
        }

        private void SpellEnded(Spell spell, SpellBinding binding)
        {
            SpellBuilder.Instance.ShowCooldown(binding, spell.PrimaryProperties.cooldown);
        }

        public void DestroySpells()
        {
            magic.DestroySpells();
        }

        public void CreateSpells(List<SpellTuple> newSpells)
        {
            // CreateSpells can be called before Unity has run Start, for instance from another
            // component's Start, so initialization is forced here to make magic non-null.
            if (!started)
            {
                Start();
            }

            spells = newSpells;
            DestroySpells();

            magic.LoadSpells(spells);
        }
    }
}
