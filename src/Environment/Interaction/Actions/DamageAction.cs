/*
 * Builds a StrikeInfo from this object's position, facing and settings, and delivers it to a
 * target. A GameObject target is tried as a CharacterHitBox first, then as a Character, and
 * otherwise only an error is logged. The Transform overload goes through that search; the
 * Character and CharacterHitBox overloads skip it. Every path runs inside InvokeEvent.
 */
using Assets.Scripts.Inspector;
using Assets.Scripts.Application.Logging;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    [MonoDoc("Damages any object with an EntityHitBox or Entity on it")]
    public class DamageAction : InteractionEvent
    {
        public int damage;
        public float stun = 1f;
        public CharacterFilter filter;
        public DamageType damageType;
        public float knockback = 0;

        public void Trigger(Transform target)
        {
            Trigger(target.gameObject);
        }

        public void Trigger(GameObject target)
        {
            InvokeEvent(() =>
            {
                CharacterHitBox hitbox = target.GetComponent<CharacterHitBox>();
                // A hit box wins over a Character on the same object, so the strike goes through
                // Strike rather than DirectDamage.
                if (hitbox)
                {
                    hitbox.Strike(MakeInfo());
                    return;
                }

                Character entity = target.GetComponent<Character>();
                if (entity)
                {
                    entity.DirectDamage(MakeInfo());
                    return;
                }

                Application.Logging.Logger.Error("Can't damage " + target);
            });
        }

        public void Trigger(Character target)
        {
            InvokeEvent(() => target.DirectDamage(MakeInfo()));
        }

        public void Trigger(CharacterHitBox hitbox)
        {
            InvokeEvent(() => hitbox.Strike(MakeInfo()));
        }

        private StrikeInfo MakeInfo()
        {
            // A new StrikeInfo is made for each hit, with this object as cause. An unset
            // damageType falls back to DamageType.GetDefaultType().
            return new StrikeInfo(gameObject, filter, damage, transform.position, transform.forward, damageType != null ? damageType : DamageType.GetDefaultType(), knockback, stun);
        }
    }
}
