/*
 * Collider-side link to a character. Once SetEntity stores the owner, Strike forwards a strike to
 * that owner's Damage and reports whether it landed, and MatchesFilter tests the same owner.
 */
using Assets.Scripts.Application.Logging;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Assets.Scripts.GameCharacter.Vitals
{
  [MonoDoc("When an EntityHitBox is hit, an Entity component can check it. This is the only way to strike an Entity")]
  [RequireComponent(typeof(Collider))]
  public class CharacterHitBox : HorseBehaviour
  {
    private ICharacter character;

    public Transform Body
    {
      get
      {
        if (character == null)
        {
          Debug.LogWarning("Entity was not set yet", gameObject);
          return null;
        }

        return character.Transform;
      }
    }


    public void SetEntity(ICharacter setCharacter)
    {
      // A second call logs an error but still replaces the stored character.
      if (character != null)
      {
        Logger.Error("Entity already set!");
      }

      character = setCharacter;
    }

    public ICharacter GetEntity()
    {
      return character;
    }

    public bool Strike(StrikeInfo info)
    {
      // A disabled hitbox refuses strikes before the character sees them.
      if (!enabled)
      {
        return false;
      }

      return character.Damage(info);
    }

    public bool MatchesFilter(CharacterFilter filter)
    {
      return filter.Matches(character);
    }
  }
}
