/*
 * Disables the listed objects through Enabler and raises onFreeze, and UnFreeze reverses both; the
 * frozen flag makes repeated calls do nothing. The timed overload runs one coroutine that waits
 * for unfreezeTime, and disabling the component unfreezes at once.
 */
using System.Collections;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Enabling;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Mechanics
{
  public class TimeFreezer : HorseBehaviour
  {
    [SerializeField] private Object[] disableOnFreeze;
    [SerializeField] private UnityEvent onFreeze;
    [SerializeField] private UnityEvent onUnFreeze;
    private bool frozen;
    private float unfreezeTime;

    /// <summary>
    /// Freezes, then schedules an unfreeze; calling Freeze(time) while a timer runs moves its end
    /// to the later of the two.
    /// </summary>
    public void Freeze(float time)
    {
      // Timing is true only while a timed freeze is pending. For example, if frozen until 12 at
      // time 10, a 1 second call keeps 12, a 5 second call moves it to 15, and neither starts a
      // second coroutine.
      bool timing = frozen && Time.time < unfreezeTime;
      unfreezeTime = timing ? Mathf.Max(unfreezeTime, Time.time + time) : Time.time + time;
      Freeze();
      if (!timing)
      {
        StartCoroutine(UnfreezeTimer());
      }
    }

    private IEnumerator UnfreezeTimer()
    {
      yield return new WaitUntil(() => Time.time >= unfreezeTime);
      UnFreeze();
    }

    private void OnDisable()
    {
      UnFreeze();
    }

    public void Freeze()
    {
      if (frozen)
      {
        return;
      }

      Enabler.Enable(this, disableOnFreeze, false);
      onFreeze.Invoke();
      frozen = true;
    }

    public void UnFreeze()
    {
      if (!frozen)
      {
        return;
      }

      Enabler.EndEnable(this, disableOnFreeze);
      onUnFreeze.Invoke();
      frozen = false;
    }
  }
}
