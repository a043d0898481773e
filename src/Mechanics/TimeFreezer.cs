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

    /// <summary>
    /// Freezes, then schedules an unfreeze; calling Freeze(time) while frozen still starts another
    /// timer.
    /// </summary>
    public void Freeze(float time)
    {
      Freeze();
      StartCoroutine(UnfreezeTimer(time));
    }

    private IEnumerator UnfreezeTimer(float time)
    {
      yield return new WaitForSeconds(time);
      UnFreeze();
    }

    /// <summary>
    /// Leaving the disabled objects switched off after this component goes away would strand them,
    /// so disabling always unfreezes.
    /// </summary>
    private void OnDisable()
    {
      UnFreeze();
    }

    public void Freeze()
    {
      // The guard keeps Enable and EndEnable calls paired, one each.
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
