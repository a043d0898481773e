using System.Collections;

namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// Runs a routine on the persistent host, for callers that cannot host it or may be disabled
    /// before it ends.
    /// </summary>
    public static class CoroutineCreator
    {
        public static UnityEngine.Coroutine CreateCoroutine(IEnumerator routine)
        {
            return CoroutineHost.Instance.StartCoroutine(routine);
        }
    }
}
