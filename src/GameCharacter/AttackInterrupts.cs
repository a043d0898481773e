/*
 * Listens to the character's damage events and fires OnInterrupt when a strike is heavy enough and
 * of a matching damage type. Each InterruptCase pairs a threshold stat with a damage type, and the
 * first matching case fires once and ends the scan.
 */
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.StatLoading;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.GameCharacter
{
  public class AttackInterrupts : HorseBehaviour
  {
    [SerializeField] private InterruptCase[] interruptCases;
    public UnityEvent OnInterrupt;
    [CompRef] private Stats stats;
    [CompRef] private Character character;

    private void Start()
    {
      character.events.damagedEvents.AddListener(Trigger);
    }

    private void Trigger(StrikeInfo strike)
    {
      foreach (InterruptCase c in interruptCases)
      {
        float amount = stats.Get(c.MinDamageToInterrupt).Value;
        // Damage must be strictly above the threshold, so a strike equal to it does not interrupt.
        if (strike.Damage > amount && c.DamageType.Matches(strike.DamageTypes))
        {
          OnInterrupt.Invoke();
          return;
        }
      }
    }
  }

  [System.Serializable]
  public class InterruptCase
  {
    public Stat MinDamageToInterrupt;
    public DamageType DamageType;
  }
}
