using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// Timers in scaled time that keep running whatever the caller's enabled state.
    /// </summary>
    public static class PermaTime
    {
        public static bool Ready => CoroutineHost.Exists;

        /// <summary>
        /// Calls back after the given seconds; 0 or less means the next frame.
        /// </summary>
        public static void StartTimer(float seconds, Action callback)
        {
            CoroutineCreator.CreateCoroutine(Timer(seconds, callback));
        }

        private static IEnumerator Timer(float seconds, Action callback)
        {
            if (seconds > 0)
            {
                yield return new WaitForSeconds(seconds);
            }
            else
            {
                yield return null;
            }
            callback();
        }
    }
}
