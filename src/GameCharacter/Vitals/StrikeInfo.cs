using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Vitals
{
    [System.Serializable]
    public class StrikeInfo
    {
        public GameObject Cause { get; private set; }
        public CharacterFilter Filter { get; private set; }
        public int Damage { get; private set; }
        /// <summary>
        /// May be supplied zero if it is not useful
        /// </summary>
        public Vector3 Point { get; private set; }
        /// <summary>
        /// May be supplied zero if it is not useful
        /// </summary>
        public Vector3 Direction { get; private set; }
        /// <summary>
        /// If multiple types are supplied, no resistances will work (the type with the highest resistance will be chosen)
        /// </summary>
        public DamageType[] DamageTypes { get; private set; }
        public float Knockback { get; private set; }
        /// <summary>
        /// How many seconds to stun the person
        /// </summary>
        public float Stun { get; private set; }

        /// <summary>
        /// Wraps the single type in a one-element array, so DamageTypes is never null through this
        /// constructor.
        /// </summary>
        public StrikeInfo(GameObject cause, CharacterFilter filter, int damage, Vector3 point, Vector3 direction,
            DamageType damageType, float knockback, float stun)
        {
            Cause = cause;
            Filter = filter;
            Damage = damage;
            Point = point;
            Direction = direction;
            DamageTypes = new[] { damageType };
            Knockback = knockback;
            Stun = stun;
        }

        /// <summary>
        /// Keeps the given array as is, so a null or empty array reaches DamageTypeFilter.Matches
        /// unchanged.
        /// </summary>
        public StrikeInfo(GameObject cause, CharacterFilter filter, int damage, Vector3 point, Vector3 direction,
            DamageType[] damageTypes, float knockback, float stun)
        {
            Cause = cause;
            Filter = filter;
            Damage = damage;
            Point = point;
            Direction = direction;
            DamageTypes = damageTypes;
            Knockback = knockback;
            Stun = stun;
        }

        /// <summary>
        /// Sets only Stun; every other property keeps its default.
        /// </summary>
        private StrikeInfo(float stun)
        {
            Stun = stun;
        }
    }
}
