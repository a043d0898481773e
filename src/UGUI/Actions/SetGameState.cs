/*
 * Component for pause controls: Toggle pauses or resumes depending on Pause.IsPaused, and
 * PauseGame passes ShowMouse on to Pause.PauseGame.
 */
using Assets.Scripts.GameTime;
using Assets.Scripts.HorseLibs;

namespace Assets.Scripts.UGUI.Actions
{
    public class SetGameState : HorseBehaviour
    {
        public bool ShowMouse;

        public void Toggle()
        {
            if (Pause.IsPaused)
                ResumeGame();
            else PauseGame();
        }

        public void PauseGame()
        {
            Pause.PauseGame(ShowMouse);
        }

        public void ResumeGame()
        {
            Pause.ResumeGame();
        }
    }
}
