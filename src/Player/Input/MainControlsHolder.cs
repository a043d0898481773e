using Assets.Scripts.Options;

namespace Assets.Scripts.Player.Input
{
    public class MainControlsHolder : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField] private InputActionDisplays displays;
        public static MainControls Controls { get; private set; }
        public static InputActionDisplays Displays { get; private set; }

        private void OnEnable()
        {
            // MainControls is built once, so handlers subscribed to it stay on it across a disable,
            // and the static Controls and Displays are shared by every other script that reads input.
            Controls ??= new MainControls();
            Controls.Enable();
            Displays = displays;
        }

        private void OnDisable()
        {
            Controls.Disable();
        }

        private void OnDestroy()
        {
            // OnDestroy disables again before disposing so the actions are released even if
            // OnDisable did not run first.
            Controls.Disable();
            Controls.Dispose();
            Controls = null;
        }
    }
}
