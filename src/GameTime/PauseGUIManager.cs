/*
 * Each frame it either waits for the open pause screen's close input or looks for a screen whose
 * open input was pressed. Opening hides the default scene, pauses the game with the mouse shown
 * and opens that screen. Closing only calls Pause.ResumeGame, and the GameResumed event then
 * restores the default scene and closes the screen.
 */
using System.Linq;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Application.Logging;
using Assets.Scripts.GameTime.Events;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities;
using UnityEngine;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Assets.Scripts.GameTime
{
  [NearObsolete("System will be replaced by uGUI")]
  public class PauseGUIManager : HorseBehaviour, EventListener<GameResumed>
  {
    public GameObject defaultScene;
    public GUIScene[] scenes;

    private GUIScene openScene;

    private void Start()
    {
      EventManager.RegisterListener(this);
    }

    private void Update()
    {
      if (openScene != null)
      {
        if (openScene.ReadyToClose())
        {
          // The scene itself is closed in HandleEvent, so a resume started elsewhere closes it as
          // well.
          Pause.ResumeGame();
        }
      }
      else
      {
        GUIScene scene = GetSceneWhere(candidate => candidate.ReadyToOpen());

        if (scene != null)
        {
          defaultScene.SetActive(false);
          Pause.PauseGame(true);
          scene.Open();
          openScene = scene;
        }
      }
    }

    private GUIScene GetSceneWhere(System.Func<GUIScene, bool> predicate)
    {
      GUIScene[] all = scenes.Where(predicate).ToArray();
      if (all.Length == 0)
      {
        return null;
      }

      if (all.Length > 1)
      {
        // When several scenes match, the first in array order wins.
        Logger.Warning("Multiple GUI Scenes are ready to " + predicate);
      }

      return all[0];
    }

    public void HandleEvent(GameResumed evt)
    {
      defaultScene.SetActive(true);

      if (openScene != null)
      {
        openScene.Close();
      }

      openScene = null;
    }
  }
}
