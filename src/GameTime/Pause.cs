/*
 * Global pause state. Pausing stores the current time scale, sets it to zero and raises
 * GamePaused; resuming restores the stored scale and raises GameResumed. Repeated pause or resume
 * calls log a warning and change nothing.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.Application.Logging;
using Assets.Scripts.GameTime.Events;
using UnityEngine;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Assets.Scripts.GameTime
{
  public static class Pause
  {
    private static float previousTimeScale;
    public static bool IsPaused { get; private set; }
    public static bool ShowingMouse { get; private set; }

    public static void PauseGame(bool showMouse)
    {
      if (IsPaused)
      {
        Logger.Warning("Game paused while already paused");
        return;
      }

      IsPaused = true;
      ShowingMouse = showMouse;
      // Saved so that a game already running at 0.5 resumes at 0.5 rather than 1.
      previousTimeScale = Time.timeScale;
      Time.timeScale = 0f;
      EventManager.Trigger(new GamePaused());
    }

    public static void ResumeGame()
    {
      if (!IsPaused)
      {
        Logger.Warning("Game resumed while already resumed");
        return;
      }

      IsPaused = false;
      ShowingMouse = false;
      Time.timeScale = previousTimeScale;
      EventManager.Trigger(new GameResumed());
    }
  }
}
