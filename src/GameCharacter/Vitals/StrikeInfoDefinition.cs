/*
 * Inspector description of a strike whose damage, knockback and stun come from Stat entries;
 * CreateStrike turns it into a StrikeInfo using a given Stats set.
 */
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.StatLoading;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Vitals
{
    [System.Serializable]
    public class StrikeInfoDefinition
    {
        [SerializeField] GameObject cause = null;
        [SerializeField] Stat damage = null;
        [SerializeField] Stat knockback = null;
        [SerializeField] CharacterFilter filter = null;
        [SerializeField] DamageType damageType = null;
        [SerializeField] Stat stun = null; // How long to stun in seconds
        public StrikeInfo CreateStrike(Stats stats, Vector3 point, Vector3 direction, float damageMultiplier = 1f)
        {
            // Only damage is multiplied, then rounded with Mathf.RoundToInt, which rounds halves
            // to even: 10 times 1.25 gives 12.5, which becomes 12.
            return new StrikeInfo(cause, filter, damage: Mathf.RoundToInt(stats.Get(damage) * damageMultiplier),
                point, direction,
                damageType, knockback: stats.Get(knockback), stun: stats.Get(stun));
        }
    }
}
