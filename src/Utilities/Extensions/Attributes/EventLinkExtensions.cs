/*
 * Draws scene-view gizmo lines from a transform to the objects behind a UnityEvent's inspector-set
 * listeners.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Utilities.Extensions.Attributes
{
    public static class EventLinkExtensions
    {
        /// <summary>
        /// Gizmo lines from `from` to the objects of the event's inspector-set listeners.
        /// </summary>
        public static void DrawLinks(this UnityEventBase evt, Transform from, Color color)
        {
            // Gizmos.color stays set for gizmos drawn after this call.
            Gizmos.color = color;
            for (int i = 0; i < evt.GetPersistentEventCount(); i++)
            {
                Object target = evt.GetPersistentTarget(i);
                // Targets that are neither a Component nor a GameObject, such as assets, draw no
                // line.
                Transform to = target is Component c ? c.transform : target is GameObject g ? g.transform : null;
                if (to != null) Gizmos.DrawLine(from.position, to.position);
            }
        }
    }
}
