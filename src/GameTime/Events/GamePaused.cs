/*
 * Event with no data, raised by Pause.PauseGame when the game is paused.
 */
using Assets.Scripts.Application.Event;

namespace Assets.Scripts.GameTime.Events
{
  public class GamePaused : GameEvent
  {
  }
}
