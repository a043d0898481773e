using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.GameCharacter.Vitals
{
    /// <summary>
    /// A damageable entity, reached through its hit boxes.
    /// </summary>
    public interface ICharacter
    {
        Transform Transform { get; }
        CharacterTeam[] DeffensiveTeams { get; }
        UnityEvent<StrikeInfo> OnDamage { get; }
        UnityEvent<StrikeInfo> OnDeath { get; }
        bool Damage(StrikeInfo info);
        void KillSelf();
    }
}
