using UnityEngine;

namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// Hidden persistent object that runs routines for CoroutineCreator, PermaTime and pools.
    /// Created on first use and kept across scene loads.
    /// </summary>
    public class CoroutineHost : MonoBehaviour
    {
        private static CoroutineHost instance;

        public static bool Exists => instance != null;

        public static CoroutineHost Instance
        {
            get
            {
                if (instance == null)
                {
                    var host = new GameObject("Coroutine Host");
                    DontDestroyOnLoad(host);
                    instance = host.AddComponent<CoroutineHost>();
                }
                return instance;
            }
        }
    }
}
