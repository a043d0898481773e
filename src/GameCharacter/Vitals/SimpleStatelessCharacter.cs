/*
 * Forwards incoming strikes to an inspector event, with no health or stats. Child hit boxes are
 * pointed at it in Awake. Damage applies the strike's character filter and the local damage type
 * filter before raising damagedEvent.
 */
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.GameCharacter.Vitals
{
    [MonoDoc("Very basic implementation of character that is just used to react to damage events. It doesn't need stats or resources.")]
    public class SimpleStatelessCharacter : HorseBehaviour, ICharacter
    {
        public TeamDamage.CharacterTeam[] deffensiveTeams;
        public DamageTypeFilter damageFilter;
        public EntityEvent damagedEvent;

        public Transform Transform => transform;
        public CharacterTeam[] DeffensiveTeams => deffensiveTeams;

        public UnityEvent<StrikeInfo> OnDamage => damagedEvent;
        /// <summary>
        /// There is no death event; callers reading OnDeath get null.
        /// </summary>
        public UnityEvent<StrikeInfo> OnDeath => null;

        protected override void Awake()
        {
            base.Awake();
            // Passing true includes inactive children, so hit boxes that are enabled later still
            // report here.
            var hitBoxes = GetComponentsInChildren<CharacterHitBox>(true);
            foreach (var hitBox in hitBoxes)
            {
                hitBox.SetEntity(this);
            }
        }

        void Start()
        {

        }

        public bool Damage(StrikeInfo info)
        {
            // Checks run in order: null strike, the strike's target filter, the damage type
            // filter, then the enabled flag. Any failure returns false without raising the event.
            if (info == null)
                return false;
            if (!info.Filter.Matches(this))
                return false;
            if (!damageFilter.Matches(info.DamageTypes))
                return false;
            if (!enabled)
                return false;
            DirectDamage(info);
            return true;
        }

        public void KillSelf()
        {
            // An empty filter has no teams and would match nothing, but DirectDamage skips the
            // filters, so this reaches damagedEvent whenever the component is enabled. The strike
            // carries 5 damage, points up and has no knockback or stun.
            var filter = new CharacterFilter();

            var info = new StrikeInfo(gameObject, filter, damage: 5,
                transform.position, Vector3.up, DamageType.GetDefaultType(), 0f, 0f);
            
            DirectDamage(info);
        }

        public void DirectDamage(StrikeInfo info)
        {
            if (!enabled)
                return;
            damagedEvent.Invoke(info);
        }
    }
}
