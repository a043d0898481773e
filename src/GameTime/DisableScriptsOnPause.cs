/*
 * Listens for the global pause and resume events, turning the listed scripts off on pause and back
 * on at resume. It registers for both event types in Start and unregisters in OnDestroy, and null
 * entries in the list are logged and skipped.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameTime.Events;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.GameTime
{
  [MonoDoc("Disables scripts when the game is paused, enables them again when the game is resumed")]
  public class DisableScriptsOnPause : HorseBehaviour, EventListener<GamePaused>, EventListener<GameResumed>
  {
    public HorseBehaviour[] scripts;

    private void Start()
    {
      // The casts select which EventListener interface is registered, since the class implements
      // two.
      EventManager.RegisterListener((EventListener<GamePaused>) this);
      EventManager.RegisterListener((EventListener<GameResumed>) this);
    }

    public void HandleEvent(GamePaused evt)
    {
      foreach (HorseBehaviour script in scripts)
      {
        if (script == null)
        {
          Debug.LogError("Script was null!", gameObject);
        }
        else
        {
          script.enabled = false;
        }
      }
    }

    public void HandleEvent(GameResumed evt)
    {
      foreach (HorseBehaviour script in scripts)
      {
        if (script == null)
        {
          Debug.LogError("Script was null!", gameObject);
        }
        else
        {
          script.enabled = true;
        }
      }
    }

    private void OnDestroy()
    {
      EventManager.UnregisterListener<GamePaused>(this);
      EventManager.UnregisterListener<GameResumed>(this);
    }
  }
}
