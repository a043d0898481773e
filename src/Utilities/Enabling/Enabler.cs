/*
 * For each target, the state seen at its first claim is kept along with the claims in order of
 * arrival. A requester holds at most one claim per target. Enable applies the new claim at once.
 * EndEnable drops the requester's claim, then applies the newest remaining one, or restores the
 * saved state and forgets the target when none remain. The table is static and shared, so a target
 * returns only once every requester that called Enable on it has called EndEnable.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Utilities.Enabling
{
    /// <summary>
    /// Lets several requesters override the enabled state of the same targets (Behaviour.enabled,
    /// GameObject.SetActive, IEnableable, or any component with an enabled property). The latest
    /// claim wins; the original state comes back when the last claim ends.
    /// </summary>
    public static class Enabler
    {
        private static readonly Dictionary<Object, (bool original, List<(Object requester, bool enabled)> claims)> states =
            new Dictionary<Object, (bool, List<(Object, bool)>)>();

        public static void Enable(this Object requester, Object[] targets, bool enabled)
        {
            if (targets == null)
            {
                return;
            }

            foreach (Object target in targets)
            {
                if (target == null)
                {
                    continue;
                }

                if (!states.TryGetValue(target, out var state))
                {
                    // The original state is read only at the first claim, so changes made to the
                    // target by other code while claims are held are overwritten when the last
                    // claim ends.
                    states[target] = state = (IsEnabled(target), new List<(Object, bool)>());
                }
                // Removing first makes a repeated Enable from the same requester replace its claim
                // and move it to the end. Example: A disables, B enables, A enables again, and the
                // target ends up enabled by A's newest claim.
                state.claims.RemoveAll(claim => ReferenceEquals(claim.requester, requester));
                state.claims.Add((requester, enabled));
                SetEnabled(target, enabled);
            }
        }

        /// <summary>
        /// Ends the requester's claim on each target; a target it holds no claim on is left alone.
        /// </summary>
        public static void EndEnable(this Object requester, Object[] targets)
        {
            if (targets == null)
            {
                return;
            }

            foreach (Object target in targets)
            {
                // RemoveAll returning 0 means this requester held no claim here, so the target is
                // not touched.
                if (target == null || !states.TryGetValue(target, out var state) ||
                    state.claims.RemoveAll(claim => ReferenceEquals(claim.requester, requester)) == 0)
                {
                    continue;
                }

                if (state.claims.Count == 0)
                {
                    states.Remove(target);
                    SetEnabled(target, state.original);
                }
                else
                {
                    // Example: claims [A:false, B:true], B ends, A remains, so the target is
                    // disabled again.
                    SetEnabled(target, state.claims[state.claims.Count - 1].enabled);
                }
            }
        }

        /// <summary>
        /// IEnableable is tested before GameObject and Behaviour, so a Behaviour implementing it is
        /// read through its own IsEnabled.
        /// </summary>
        private static bool IsEnabled(Object target)
        {
            switch (target)
            {
                case IEnableable enableable:
                    return enableable.IsEnabled;
                case GameObject gameObject:
                    return gameObject.activeSelf;
                case Behaviour behaviour:
                    return behaviour.enabled;
                default:
                    // Any other type is read through a public instance property named enabled;
                    // without one, GetProperty gives null and this line throws.
                    return (bool) target.GetType().GetProperty("enabled").GetValue(target);
            }
        }

        /// <summary>
        /// The cases run in the same order as in IsEnabled, so each target is written through the
        /// same route it was read by.
        /// </summary>
        private static void SetEnabled(Object target, bool enabled)
        {
            switch (target)
            {
                case IEnableable enableable:
                    enableable.SetEnabled(enabled);
                    break;
                case GameObject gameObject:
                    gameObject.SetActive(enabled);
                    break;
                case Behaviour behaviour:
                    behaviour.enabled = enabled;
                    break;
                default:
                    target.GetType().GetProperty("enabled").SetValue(target, enabled);
                    break;
            }
        }
    }
}
