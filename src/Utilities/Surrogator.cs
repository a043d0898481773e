using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// Keeps objects alive, detached from their owners, until each is done (e.g. a trail fading
    /// after its projectile is gone).
    /// </summary>
    public class Surrogator
    {
        public static Surrogator Instance { get; } = new Surrogator();

        /// <summary>
        /// Detaches the target at once; calls Done on the first frame DoneCheck holds.
        /// </summary>
        public void GiveSurrogate(SurrogateTuple tuple)
        {
            if (tuple.Target != null) tuple.Target.transform.SetParent(null, true);
            CoroutineCreator.CreateCoroutine(Keep(tuple));
        }

        private static IEnumerator Keep(SurrogateTuple tuple)
        {
            while (tuple.DoneCheck != null && !tuple.DoneCheck())
            {
                yield return null;
            }
            tuple.Done?.Invoke(tuple);
        }
    }
}
