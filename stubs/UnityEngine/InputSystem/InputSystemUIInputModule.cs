// Stand-in for UnityEngine.InputSystem.UI (Input System package): the UI input module, imported by the game but not called.
namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour
    {
    }
}
