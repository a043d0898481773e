/*
 * Damages characters repeatedly while they are registered. StartDamage begins one coroutine per
 * Character that strikes every delay seconds, and EndDamage stops that coroutine and forgets the
 * character. A GameObject input becomes a Character through a hit box's Body or through a
 * Character on the object itself. The dictionary records who is being damaged, so repeated starts
 * don't stack and a stopped character can be started again.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Application.Logging;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    [MonoDoc("Damages any object with an EntityHitBox or Entity on it")]
    public class DamageOverTimeAction : HorseBehaviour
    {
        public int damage;
        public float stun = 1f;
        public float delay;
        public CharacterFilter filter;
        public DamageType damageType;
        public float knockback = 0;

        /// <summary>
        /// Maps each Character to its running coroutine, so EndDamage can stop exactly that one.
        /// </summary>
        private Dictionary<Character, UnityEngine.Coroutine> damages;

        protected override void Awake()
        {
            base.Awake();
            damages = new Dictionary<Character, UnityEngine.Coroutine>();
        }

        public void StartDamage(GameObject target)
        {
            StartDamage(GetCharacter(target));
        }

        public void StartDamage(Character target)
        {
            // A character already being damaged keeps its one running coroutine.
            if(target is not null && !damages.ContainsKey(target))
                damages[target] = StartCoroutine(DamageSequence(target));
        }

        public void EndDamage(GameObject target)
        {
            EndDamage(GetCharacter(target));
        }

        public void EndDamage(Character target)
        {
            // The entry leaves the dictionary on stopping, so the character can be damaged again.
            if(target is not null && damages.Remove(target, out UnityEngine.Coroutine coroutine))
                StopCoroutine(coroutine);
        }

        private Character GetCharacter(GameObject target)
        {
            CharacterHitBox hitbox = target.GetComponent<CharacterHitBox>();
            if (hitbox)
            {
                // A hit box leads to its Body, so a hit on any hit box damages the Character on
                // that body.
                return hitbox.Body.GetComponent<Character>();
            }

            Character entity = target.GetComponent<Character>();
            if (entity)
            {
                return entity;
            }

            Application.Logging.Logger.Error("Can't damage " + target);
            // A null return is skipped by StartDamage and EndDamage.
            return null;
        }

        private IEnumerator DamageSequence(Character character)
        {
            // The first hit lands at once, before any wait. The loop ends by itself once this
            // component is inactive or disabled, but the dictionary entry stays, so StartDamage
            // ignores that character until EndDamage removes it.
            while (isActiveAndEnabled)
            {
                character.DirectDamage(MakeInfo());
                // With delay 0.5, hits land at 0, 0.5 and 1.0 seconds, and so on.
                yield return new WaitForSeconds(delay);
            }
        }

        private StrikeInfo MakeInfo()
        {
            return new StrikeInfo(gameObject, filter, damage, transform.position, transform.forward, damageType != null ? damageType : DamageType.GetDefaultType(), knockback, stun);
        }
    }
}
