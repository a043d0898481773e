/*
 * Spawns a breakable shield character as a child of the caster, raises it on each cast and turns
 * incoming hits into child spell casts. SpellStart builds the shield once and leaves it hidden.
 * CastBegin refills its health, shows it and restarts a lifetime timer. Damage and death events
 * from the shield character both route through Struck, which aims a child cast back at the
 * striker. Death or timeout plays the disable animation and hides the shield again.
 */
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.StatLoading;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using System;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.Shield
{
    public class Shield : SubSpell
    {
        public StatsDefinition stats;

        public GameObject shieldPrefab;

        [Space(15)]
        public float lifetime;

        [Header("Mecanim")]
        public string mecanimEnable = "Enable";
        public string mecanimDisable = "Disable";

        private GameObject shield;
        private Character shieldCharacter;
        private Animator shieldAnimator;
        private UnityEngine.Coroutine timer;

        [Tooltip("Damage of this type will set child spell targets to the strike cause. Set it to melee or similar.")]
        public DamageTypeFilter closeRangeTypes;

        public override void SpellStart()
        {
            base.SpellStart();

            shieldAnimator = shieldPrefab.CreateInstance<Animator>(true);
            shield = shieldAnimator.gameObject;
            shieldCharacter = shield.GetComponent<Character>();
            shield.GetComponent<Stats>().SetStats(stats);
            shield.GetComponent<ConsumableResourceManager>().ForceReset();
            shieldCharacter.SetToMaxHealth();

            // Parenting changes localPosition to keep the world position, so the prefab's own
            // local offset is saved here and restored once the shield hangs under the caster.
            Vector3 lastLocalPosition = shield.transform.localPosition;
            shield.transform.parent = Dependencies.Character.transform;
            shieldAnimator.transform.localPosition = lastLocalPosition;

            // Hidden until the first cast; the listeners below are registered once here, so every
            // later cast reuses them.
            shield.SetActive(false);

            shieldCharacter.events.killedEvents.AddListener(OnKilled);
            shieldCharacter.events.damagedEvents.AddListener(Struck);
        }

        protected override bool CastBegin()
        {
            base.CastBegin();

            Dependencies.Events.Flash();

            shieldCharacter.SetToMaxHealth();

            shield.SetActive(true);
            shield.transform.up = Vector3.up;
            shieldAnimator.SetTrigger(mecanimEnable);

            // Stopping the old timer means a recast while the shield is up restarts the full
            // lifetime instead of leaving an earlier timer running.
            if (timer != null)
            {
                shieldCharacter.StopCoroutine(timer);
            }

            timer = shieldCharacter.StartCoroutine(DeathTimer());

            return true;
        }

        private System.Collections.IEnumerator DeathTimer()
        {
            yield return new WaitForSeconds(lifetime);
            // Timeout reuses the death path with a null cause, so Struck casts nothing, and a
            // point 10 units above the shield, so its up axis ends pointing straight up.
            OnKilled(new StrikeInfo(null, null, 0, shield.transform.position + Vector3.up * 10f, Vector3.zero, (DamageType)null, 0, 0));
        }

        private void OnKilled(StrikeInfo strike)
        {
            Struck(strike);
            shield.transform.up = strike.Point - shield.transform.position;
            shieldCharacter.StartCustomCoroutine(KilledSequence());
        }

        private void Struck(StrikeInfo strike)
        {
            if (strike.Cause == null)
            {
                return;
            }

            Vector3 center = strike.Cause.transform.position;
            AimTarget target = strike.Cause.GetComponentInChildren<AimTarget>();

            if (target != null)
            {
                center = target.transform.position;
            }

            // The vertical part is replaced with 0.5 before normalizing: a striker 4 units ahead
            // at any height gives (0, 0.5, 4), about (0, 0.12, 0.99), so child casts tilt upward,
            // less the farther away the striker is horizontally.
            Vector3 dir = center - shield.transform.position;
            dir.y = .5f; //Clamping.
            dir.Normalize();

            // Matching damage types make the striker the child spells' target override before the
            // cast.
            if (closeRangeTypes.Matches(strike.DamageTypes))
            {
                SetChildTargetOverrides(new GameObject[] { strike.Cause });
            }

            CastChildSpell(strike.Point, dir);
        }

        private System.Collections.IEnumerator KilledSequence()
        {
            shieldAnimator.SetTrigger(mecanimDisable);
            yield return new Coroutine.Returns.WaitForAnimation(shieldAnimator, mecanimDisable);
            shield.SetActive(false);
        }

        public override void Destroy()
        {
            base.Destroy();
            UnityEngine.Object.Destroy(shield);
        }

        protected override object GetEditorPropertyFilter()
        {
            return new {
            };
        }
    }
}
