using UnityEngine;

namespace Assets.Scripts.UGUI.Actions
{
    /// <summary>
    /// Opens URL when the application quits (added by OpenURL.OpenURLOnClose).
    /// </summary>
    public class OpenURLOnQuit : MonoBehaviour
    {
        public string URL;

        private void OnApplicationQuit()
        {
            if (!string.IsNullOrEmpty(URL))
                UnityEngine.Application.OpenURL(URL);
        }
    }
}
