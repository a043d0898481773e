/*
 * Component that opens its URL either right away or when the game quits. OpenURLOnClose creates at
 * most one persistent loader object, found by name, which hands the URL to an OpenURLOnQuit
 * component.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using UnityEngine;
namespace Assets.Scripts.UGUI.Actions
{
    [NearObsolete("System will be replaced by uGUI")]
    [MonoDoc("Opens a URL when the game closes or immediately.")]
    public class OpenURL : HorseBehaviour
    {
        private const string GAME_OBJECT_NAME = "URL Loader - On Quit";

        public string URL;

        GameObject loaderGO = null;
        public void OpenURLOnClose()
        {
            // The name lookup also finds a loader made by another OpenURL, so only the URL of the
            // first call is kept.
            if (loaderGO == null && GameObject.Find(GAME_OBJECT_NAME) == null) {
                loaderGO = new GameObject(GAME_OBJECT_NAME);

                DontDestroyOnLoad(loaderGO);
                loaderGO.AddComponent<OpenURLOnQuit>().URL = URL;
            }
        }

        public void OpenURLNow()
        {
            if (string.IsNullOrEmpty(URL))
                return;
            UnityEngine.Application.OpenURL(URL);
        }
    }
}
