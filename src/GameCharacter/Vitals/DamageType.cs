/*
 * Damage type assets that can nest sub-types; a type matches a list when it, or any sub-type
 * searched recursively, is in that list.
 */
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Vitals
{
  [CreateAssetMenu(menuName = "Data/Damage Type")]
  public class DamageType : ScriptableObject
  {
    private static DamageType defaultType;

    public DamageType[] subTypes;

    public static DamageType GetDefaultType()
    {
      // The default type is created on the first call and reused after that.
      return defaultType ?? (defaultType = CreateInstance<DamageType>());
    }

    public bool Matches(DamageType[] types)
    {
      if (types.Contains(this))
      {
        return true;
      }

      return subTypes.Any(t => t.Matches(types));
    }
  }
}
