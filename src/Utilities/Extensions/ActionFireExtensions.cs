using System;

namespace Assets.Scripts.Utilities.Extensions
{
    /// <summary>
    /// Invoke that does nothing when no handler is attached.
    /// </summary>
    public static class ActionFireExtensions
    {
        public static void Fire(this Action action)
        {
            action?.Invoke();
        }

        public static void Fire<T1, T2>(this Action<T1, T2> action, T1 first, T2 second)
        {
            action?.Invoke(first, second);
        }
    }
}
