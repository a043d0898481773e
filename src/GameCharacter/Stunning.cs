/*
 * Gives a damaged character a chance to be stunned that depends on the hit's size relative to
 * maximum health. A successful roll disables the listed objects through Enabler until a resume
 * time that Update checks each frame, and successful rolls while already stunned push that time
 * further out.
 */
using System.Linq.Expressions;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.StatLoading;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Enabling;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.GameCharacter
{
  public class Stunning : HorseBehaviour
  {
    [SerializeField] private Stat minPercentage;
    [SerializeField] private Stat minChance;
    [SerializeField] private Stat maxPercentage;
    [SerializeField] private Stat maxChance;
    [SerializeField] private Stat durationStat;
    [SerializeField] private Object[] disableOnPause;
		public UnityEvent OnStun;
    [CompRef] private Stats stats;
    [CompRef] private Character character;
    private StatValue duration;
    private float resumeTime;
    private bool stunned;

    private void Start()
    {
      duration = stats.Get(durationStat);
      character.events.damagedEvents.AddListener(Trigger);
    }

    private void Trigger(StrikeInfo strike)
    {
      if (stunned)
      {
        // While stunned, each successful roll adds one more full duration to the existing resume
        // time rather than restarting it from now.
        if (TryStun(strike))
        {
          resumeTime += duration;
        }

        return;
      }

      if (!TryStun(strike))
      {
        return;
      }

      resumeTime = Time.time + duration;
      stunned = true;
      Enabler.Enable(this, disableOnPause, false);
    }

    private void Update()
    {
      if (Time.time > resumeTime)
      {
        stunned = false;
        Enabler.EndEnable(this, disableOnPause);
      }
    }

    private bool TryStun(StrikeInfo strike)
    {
      // Damage over max health, clamped to 0..1, is mapped by GameMath.Map from the percentage
      // range onto the chance range; for example, 30 damage on 100 max health enters as 0.3.
      float chance = GameMath.Map(Mathf.Clamp01(strike.Damage/character.Health.MaxAmount),
        stats.Get(minPercentage), stats.Get(maxPercentage),
        stats.Get(minChance), stats.Get(maxChance));

      // The second clamp keeps the chance between 0 and 1 even when the mapped value falls outside
      // that range.
      chance = Mathf.Clamp01(chance);

      bool success = Random.value < chance;

      if (success)
      {
        OnStun.Invoke();
      }

      return success;
    }
  }
}
