/*
 * Runtime pairing of a primary and a secondary sub-spell. The constructor wires the primary's
 * child-cast hooks to the secondary and aligns the secondary's properties; callers then drive
 * CastBegin, CastContinue and CastEnd on the primary, charging costs to the resource slot in
 * SpellDependencies, while the primary triggers the secondary through CastSecondary.
 */
using Assets.Scripts.Spells.Tuples;
using Assets.Scripts.Utilities.Extensions;
using System;
using UnityEngine;

namespace Assets.Scripts.Spells
{
    public class Spell
    {
        public SpellTuple Definition { get; private set; }
        public bool Casting { get; private set; }

        public PrimarySlot Primary { get; private set; }
        public SecondarySlot Secondary { get; private set; }
        public GenericSpellProperties PrimaryProperties => Primary.subSpell.properties;
        public GenericSpellProperties SecondaryProperties => Secondary.subSpell.properties;
        public SpellDependencies Dependencies { get; private set; }

        public event Action OnDestroy;
        public event Action OnCast;

        /// <summary>
        /// Starting at negative infinity makes the elapsed time infinite, so ReadyToContinue
        /// reports false until a cast has begun.
        /// </summary>
        private float timeOfLastCastStart = float.NegativeInfinity;
        private Vector3 userCastDirection;

        

        public Spell(SpellTuple definition, SpellDependencies dependencies, PrimarySlot primary, SecondarySlot secondary)
        {
            Definition = definition;
            Dependencies = dependencies;
            Primary = primary;
            Secondary = secondary;

            Primary.subSpell.CastChildSpell = CastSecondary;
            Primary.subSpell.SetChildTargetOverrides = (targets) => Secondary.subSpell.TargetOverrides = targets;
            // The secondary gets no-op hooks, so anything it tries to cast as a child goes nowhere
            // and chaining stops at two levels.
            Secondary.subSpell.CastChildSpell = (_, __) => { };
            Secondary.subSpell.SetChildTargetOverrides = (_) => { };

            // Secondary should have the same cooldown as the primary
            SecondaryProperties.cooldown = PrimaryProperties.cooldown;
            // Scales the secondary's pool by the children each primary cast spawns, e.g. 1.0 times
            // a childCastCount of 3 gives 3.0.
            SecondaryProperties.poolSizeMultiplier *= PrimaryProperties.childCastCount;

            Primary.subSpell.SpellStart();
            Secondary.subSpell.SpellStart();
        }

        public bool CastBegin(Func<Vector3> position, Func<Vector3> direction)
        {
            // Casting, the aim direction and the start time are set before the primary answers, so
            // even a refused cast restarts the continuous window.
            Casting = true;
            userCastDirection = direction();
            timeOfLastCastStart = Time.time;
            if (Primary.subSpell.CastBegin(position, direction))
            {
                // Charged only when the primary accepts; the amount is the primary's and
                // secondary's begin costs added together.
                Dependencies.Resources.UseResource(CalculateStartResources());
                OnCast.Fire();
                return true;
            }
            return false;
        }

        public void CastContinue()
        {
            Primary.subSpell.CastContinue();
            // The continue cost is per second: 10 per second at a 0.02 s frame charges 0.2.
            var resourceToConsume = PrimaryProperties.continueResourceAmount * Time.deltaTime;
            Dependencies.Resources.UseResource(resourceToConsume);
        }

        public void CastEnd()
        {
            Casting = false;
            Primary.subSpell.CastEnd();
        }

        public void Cleanup()
        {
            if (Primary.subSpell.IsActive())
                CastEnd();
            Primary.subSpell.Cleanup();
            Secondary.subSpell.Cleanup();
        }

        public bool ReadyToCast(bool alertOnNot)
        {
            var resourceToConsume = CalculateStartResources();
            return Dependencies.Resources.ReadyToUseResource(resourceToConsume, alertOnNot);
        }

        public bool ReadyToContinue()
        {
            var resourceToConsume = PrimaryProperties.continueResourceAmount * Time.deltaTime;
            if (!Dependencies.Resources.ReadyToUseResource(resourceToConsume, false))
                return false;
            // True while less than maxContinuousTime has passed since the last CastBegin, e.g.
            // with 2 s and a start at t=5, until just before t=7.
            return Time.time - timeOfLastCastStart < PrimaryProperties.maxContinuousTime;
        }

        float CalculateStartResources()
        {
            return PrimaryProperties.BeginResourceAmount + (SecondaryProperties == null ? 0 : SecondaryProperties.BeginResourceAmount);
        }

        private void CastSecondary(Vector3 position, Vector3 direction)
        {
            // With userAimsSecondary set, the secondary fires along the direction read at
            // CastBegin instead of the one the primary passes in.
            if (Secondary.userAimsSecondary)
                direction = userCastDirection;
            Secondary.caster.Cast(Dependencies.Character, Secondary.subSpell, position, direction);
        }

        public void LateUpdate()
        {
            Primary.subSpell.LateUpdate();
            Secondary.subSpell.LateUpdate();
        }

        public void Destroy()
        {
            Primary.subSpell.Destroy();
            Secondary.subSpell.Destroy();
            OnDestroy?.Invoke();
        }
    }
}
