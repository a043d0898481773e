/*
 * Holds one Spell per SpellBinding and runs casting through begin, continue and end calls made by
 * other scripts. Beginning a cast checks a cooldown, the spell's own readiness and whether the
 * cast source overlaps the environment, then hands the Spell functions for its source position and
 * aim. A successful cast sets short cooldowns, and ending a cast sets full ones. One cooldown pair
 * is shared by all bindings. CastContinuous re-begins an inactive spell automatically with the
 * last aim once the auto cooldown passes. AddSpell builds each spell from a tuple, applying
 * element overrides and wiring its sub-spells with strike rules and failure handling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.Effects.Post;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.SubSpells;
using Assets.Scripts.Spells.Tuples;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.HorseTags;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.GameCharacter.CharacterMagic
{
    [MonoDoc("Manages spells. Does not do anything on it's own, but other scripts can call upon it.")]
    [RequireComponent(typeof(ConsumableResourceManager))]
    public class Magic : HorseBehaviour
    {
        [Tooltip("Mount point on the character that spell will be cast from")] [SerializeField] 
        private Transform spellSourcePosition;
        
        [Tooltip("An overlap will occur at the spell source position to see if it's inside the environment")] [SerializeField]
        private LayerMask safeSourceMask = 4097;
        [SerializeField] private Transform safeSourcePosition;
        [SerializeField] private float safeSourceRadius = 0.5f;
        
        [Tooltip("Character consumable resource that will be used while casting")] [SerializeField] 
        private ConsumableResource resource;
        [Tooltip("Defines what entities can be hit by these spells")] [SerializeField] 
        private CharacterFilter offensiveFilter;
        [Tooltip("Objects with this tag will not be struck by magic")] [SerializeField] 
        private HorseTag neverStrikeTag;
        [SerializeField] private float headRecoilForce = 1f;
        [SerializeField] private ClipTuple failAudio;
        [SerializeField] private MagicEvents events;
        [SerializeField] private BoneHeadRecoil headRecoil;

        /// <summary>
        /// Lets AddSpell and DestroySpells run Start early when they are called before Unity does,
        /// and keeps the later Unity call from resetting state.
        /// </summary>
        private bool started = false;
        
        private Dictionary<SpellBinding, Spell> spells;
        private ConsumableResourceManager resources;
        /// <summary>
        /// Absolute Time.time values; casting is refused before cooldownTime, and auto-recasting
        /// before autoCooldownTime.
        /// </summary>
        private float cooldownTime;
        private float autoCooldownTime;
        /// <summary>
        /// The aim function from the latest begin attempt that passed the checks; auto-recasts
        /// reuse it.
        /// </summary>
        private Func<Vector3> currentDirection;
        
        public event Action<Spell, SpellBinding> OnSpellCast;
        public event Action<Spell, SpellBinding> OnSpellEnded;
        public event Action<Spell> OnSpellLoad;
        public IEnumerable<Spell> Spells => spells?.Values;
        public Transform SpellSourcePosition => spellSourcePosition;

        private void Start()
        {
            if (started)
            {
                return;
            }

            started = true;
            // Ends all casts when the character is killed.
            GetComponent<Character>().events.killedEvents.AddListener(HandleKilled);
            spells = new Dictionary<SpellBinding, Spell>();
            resources = GetComponent<ConsumableResourceManager>();
        }

        private void OnEnable()
        {
            // Unity calls OnEnable before Start, so the first enable is skipped; later re-enables
            // end any cast left running.
            if (started)
            {
                // Ends every spell that is still being cast.
                foreach (SpellBinding spellBinding in spells.Keys)
                {
                    CastEnd(spellBinding);
                }
            }
        }

        private void LateUpdate()
        {
            foreach (Spell spell in spells.Values)
            {
                // Forwards the per-frame late update to every loaded spell.
                spell.LateUpdate();
            }
        }

        
        /// <summary>
        /// Begin casting spell at target position
        /// </summary>
        public void CastBeginPosition(SpellBinding binding, Vector3 position, bool automated = false)
        {
            // The direction is recomputed from the source's current position each time it is read,
            // so the aim follows the moving source toward a fixed point. The result is not
            // normalised.
            CastBeginDirection(binding, () => DirectionToTarget(position), automated);
        }

        /// <summary>
        /// Begin casting spell in target direction
        /// </summary>
        public void CastBeginDirection(SpellBinding binding, Func<Vector3> direction, bool automated = false)
        {
            // A spell that is not ready fails silently; the failure still ends the cast and pushes
            // the auto cooldown back.
            if (!SpellIsReadyToCast(binding, true))
            {
                FailSpell(binding, true);
                return;
            }

            if (IsCasterCovered())
            {
                // Fail audio plays only for manual casts; automated recasts fail silently.
                FailSpell(binding, automated);
                return;
            }

            // Start events fire before the Spell decides whether the cast begins.
            events.Start();
            currentDirection = direction;
            // The indexer cannot miss here because the readiness check already required the
            // binding to exist.
            Spell spell = spells[binding];
            if (spell.CastBegin(() => spellSourcePosition.position, direction))
            {
                SpellCast(spell, binding);
            }
        }

        private void SpellCast(Spell spell, SpellBinding binding)
        {
            if (spell == null)
            {
                return;
            }
            
            // A primary NullSpell casts nothing, so it gets no event, recoil or cooldown.
            if (spell.Primary.subSpell is NullSpell)
            {
                return;
            }

            if (OnSpellCast != null) 
                OnSpellCast.Invoke(spell, binding);
            if (headRecoil != null) 
                headRecoil.Recoil(spell.PrimaryProperties.visualRecoil * headRecoilForce);
            // Cast start sets a quarter of the full cooldowns. With cooldown 2 and auto factor
            // 1.5, casting is blocked for 0.5 s and auto-recasting for 0.75 s.
            cooldownTime = Time.time + spell.PrimaryProperties.cooldown * 0.25f;
            autoCooldownTime = Time.time + spell.PrimaryProperties.cooldown * spell.PrimaryProperties.autoCooldownFactor * 0.25f;
        }

        /// <summary>
        /// Investigate currently active spell.
        /// </summary>
        public void CastContinuous(SpellBinding binding)
        {
            if (!spells.TryGetValue(binding, out Spell spell))
            {
                return;
            }
            
            // Handle auto-casing for spells
            if (!spell.Primary.subSpell.IsActive() && SpellIsReadyToCast(binding, false) && Time.time > autoCooldownTime)
            {
                CastBeginDirection(binding, currentDirection, true);
                return;
            }

            if (!spell.Primary.subSpell.IsActive())
            {
                return;
            }

            // An active spell is ended when it can no longer continue or when the source becomes
            // covered.
            if (!spell.ReadyToContinue())
            {
                CastEnd(binding);
                return;
            }

            if (IsCasterCovered())
            {
                CastEnd(binding);
                return;
            }
            
            spell.CastContinue();
        }

        /// <summary>
        /// Stop casting spell.
        /// </summary>
        public void CastEnd(SpellBinding binding)
        {
            if (!spells.TryGetValue(binding, out Spell spell))
            {
                return;
            }
            
            // Ending an idle spell does nothing, so repeated or blanket calls (on enable, on
            // death) are harmless.
            if (!spell.Primary.subSpell.IsActive())
            {
                return;
            }
            
            // Full cooldowns from the moment of ending; cooldown 2 with factor 1.5 blocks casting
            // for 2 s and auto-recasting for 3 s.
            cooldownTime = Time.time + spell.PrimaryProperties.cooldown;
            autoCooldownTime = Time.time + spell.PrimaryProperties.cooldown * spell.PrimaryProperties.autoCooldownFactor;
            // End events fire before the Spell ends, and listeners of OnSpellEnded are told last.
            events.End();
            spell.CastEnd();
            if (OnSpellEnded != null) OnSpellEnded.Invoke(spell, binding);
        }

        /// <summary>
        /// Load a set of spells into the magic system.
        /// </summary>
        public void LoadSpells(List<SpellTuple> spells)
        {
            // Adds or replaces per binding; bindings not in the list are kept.
            foreach (SpellTuple spell in spells)
            {
                AddSpell(spell);
            }
        }

        /// <summary>
        /// Add a spell to the magic system.
        /// </summary>
        public void AddSpell(SpellTuple spellTuple)
        {
            if (!started)
            {
                Start();
            }

            PrimarySlot primary = spellTuple.GetMainPrimary();
            SecondarySlot secondary = spellTuple.SecondaryElement.secondary;

            // With a real secondary element, the first override whose secondary element name
            // matches replaces both slots.
            if (!spellTuple.SecondaryElement.IsNullElement)
            {
                var @override = spellTuple.PrimaryElement.overrides.FirstOrDefault(p => 
                    p.secondaryElement.elementName == spellTuple.SecondaryElement.elementName);

                if (@override != null)
                {
                    primary = @override.primaryOverride;
                    secondary = @override.secondaryOverride;
                }
            }

            // All later setup works on the results of Instantiate, not on the tuple's own slots.
            primary = primary.Instantiate();
            secondary = secondary.Instantiate();
            // The primary sub-spell gets the serialised events and expensive effects. The
            // secondary gets a fresh MagicEvents whose events stay null and so fire nothing, and
            // expensive effects are turned off for it.
            SetupSubSpell(spellTuple.Binding, primary.subSpell, true);
            SetupSubSpell(spellTuple.Binding, secondary.subSpell, false);

            // The spell draws on the resource slot chosen in the inspector.
            SpellDependencies spellDependencies = new SpellDependencies(this, resources.GetSlot(resource));
            Spell spell = new Spell(spellTuple, spellDependencies, primary, secondary);

            // Assigning by key replaces any spell already bound to this binding.
            spells[spellTuple.Binding] = spell;
            if (OnSpellLoad != null) OnSpellLoad.Invoke(spell);
        }

        private void SetupSubSpell(SpellBinding binding, SubSpell subSpell, bool primary)
        {
            subSpell.CanStrikeObject = CanStrike;
            subSpell.OffensiveFilter = offensiveFilter;
            // Failures raised by a sub-spell always play the fail audio.
            subSpell.FailSpell = () => { FailSpell(binding, false); };
            SubSpellDependencies dependencies = new SubSpellDependencies(gameObject,
                                                                     GetComponent<Character>().baseObject,
                                                                         this,
                                                                         GlobalRequirements.Instance.CameraShake,
                                                                                          (primary ? events : new MagicEvents()));
            
            subSpell.Dependencies = dependencies;
            subSpell.ExpensiveEffects = primary;
        }

        /// <summary>
        /// Ends the cast, a no-op if idle, and then pushes the auto cooldown further back. The push
        /// is 0.5 s for an unknown binding, or cooldown times the auto factor otherwise, e.g.
        /// cooldown 2 and factor 1.5 add 3 s.
        /// </summary>
        private void FailSpell(SpellBinding binding, bool silent)
        {
            if (!silent)
            {
                failAudio.Use2D();
            }
            CastEnd(binding);
            if (!spells.ContainsKey(binding))
            {
                autoCooldownTime += 0.5f;
            }
            else
            {
                Spell spell = spells[binding];
                autoCooldownTime += spell.PrimaryProperties.cooldown * spell.PrimaryProperties.autoCooldownFactor;
            }
        }

        private bool IsCasterCovered()
        {
            // With no safe source transform assigned, the caster never counts as covered.
            return safeSourcePosition != null && Physics.OverlapSphere(safeSourcePosition.position, safeSourceRadius,
                safeSourceMask).Length != 0;
        }

        /// <summary>
        /// Used by sub-spells to decide what to hit. A missing victim or a collider without a hit
        /// box is strikable, the never-strike tag always excludes, and a hit box must match the
        /// offensive filter.
        /// </summary>
        private bool CanStrike(Collider victim)
        {
            if (victim == null || victim.gameObject == null)
            {
                return true;
            }

            if (victim.gameObject.HasHorseTag(neverStrikeTag))
            {
                return false;
            }

            CharacterHitBox target = victim.gameObject.GetComponent<CharacterHitBox>();
            if (target == null)
            {
                return true;
            }

            return target.MatchesFilter(offensiveFilter);
        }

        public void DestroySpells()
        {
            // Runs Start early so the dictionary exists even if this is called before Unity starts
            // the component.
            if (!started)
            {
                Start();
            }

            foreach (Spell spell in spells.Values)
            {
                spell.Destroy();
            }
            spells.Clear();
        }

        public bool SpellIsReadyToCast(SpellBinding binding, bool alertOnNot)
        {
            // The shared cooldown is checked first, so during it no spell reports why it is not
            // ready.
            if (Time.time < cooldownTime)
            {
                return false;
            }
            return spells.TryGetValue(binding, out Spell spell) && spell.ReadyToCast(alertOnNot);
        }

        public void HandleKilled(StrikeInfo strike)
        {
            foreach (SpellBinding spellBinding in spells.Keys)
            {
                CastEnd(spellBinding);
            }
        }

        private Vector3 DirectionToTarget(Vector3 target)
        {
            return target - spellSourcePosition.position;
        }

        public GenericSpellProperties GetSpellProperties(SpellBinding binding)
        {
            // Indexes directly, so an unloaded binding throws KeyNotFoundException.
            return spells[binding].PrimaryProperties;
        }
    }

    /// <summary>
    /// Inspector-assigned hooks for cast stages. The null checks let an instance created with new,
    /// whose events are null, be called without effect.
    /// </summary>
    [Serializable]
    public class MagicEvents
    {
        [SerializeField] private UnityEvent OnMagicIgnite;
        [SerializeField] private UnityEvent OnMagicExtinguish;
        [SerializeField] private UnityEvent OnMagicFlash;
        [SerializeField] private UnityEvent OnMagicStart;
        [SerializeField] private UnityEvent OnMagicEnd;

        public void Ignite()
        {
            if (OnMagicIgnite != null)
                OnMagicIgnite.Invoke();
        }

        public void Extinguish()
        {
            if (OnMagicExtinguish != null)
                OnMagicExtinguish.Invoke();
        }

        public void Flash()
        {
            if (OnMagicFlash != null)
                OnMagicFlash.Invoke();
        }

        public void Start()
        {
            if (OnMagicStart != null)
                OnMagicStart.Invoke();
        }

        public void End()
        {
            if (OnMagicEnd != null)
                OnMagicEnd.Invoke();
        }
    }
}
