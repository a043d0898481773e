/*
 * One pause-menu screen that tracks whether it is open and which input buttons open or close it.
 * Closing follows the switch mode: HOLD closes when a button is released, and TOGGLE closes on a
 * fresh press.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.GameTime
{
  [System.Serializable]
  public class GUIScene
  {
    [Tooltip("For description only")]
    public string name;
    public string[] openButtons;
    public string[] closeButtons;
    public SwitchMode switchMode;
    public GameObject sceneObject;
    private bool open;

    public bool ReadyToOpen()
    {
      // Opening needs a press of any listed open button this frame.
      return !open &&
             openButtons.Any(Input.GetButtonDown);
    }

    public bool ReadyToClose()
    {
      if (!open)
      {
        return false;
      }

      if (switchMode == SwitchMode.HOLD)
      {
        return closeButtons.Any(Input.GetButtonUp);
      }

      if (switchMode == SwitchMode.TOGGLE)
      {
        return closeButtons.Any(Input.GetButtonDown);
      }

      // Any switch mode other than HOLD or TOGGLE throws once the scene is open.
      throw new InvalidOperationException();
    }

    public void Open()
    {
      sceneObject.SetActive(true);
      open = true;
    }

    public void Close()
    {
      sceneObject.SetActive(false);
      open = false;
    }
  }
}
