using System.Collections.Generic;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Player.Input;
using UnityEngine;

namespace Assets.Scripts.UGUI.Radial
{
    /// <summary>
    /// Lays its items on a circle and highlights the one a virtual pointer, moved by the Look input
    /// (mouse delta or right stick), points at.
    /// </summary>
    public class RadialMenu : HorseBehaviour
    {
        [Tooltip("Distance of the items from the centre; the pointer is kept inside it")]
        public float radius = 100;
        [Tooltip("Pointer distance from the centre below which nothing is highlighted")]
        public float deadZone = 20;
        public float highlightScale = 1.2f;

        private List<RadialItem> items = new List<RadialItem>();
        private Vector2 pointer;

        /// <summary>
        /// The item under the pointer, or null.
        /// </summary>
        public RadialItem CurrentHighlight { get; private set; }

        /// <summary>
        /// Places the items clockwise from the top; a null entry keeps its place empty.
        /// </summary>
        public void SetItems(List<RadialItem> newItems)
        {
            items = newItems;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == null)
                    continue;
                items[i].transform.SetParent(transform, false);
                items[i].transform.localPosition = Direction(i) * radius;
            }
            SetHighlight(null);
        }

        /// <summary>
        /// Commits the current pointer to the highlight.
        /// </summary>
        public void Select()
        {
            RadialItem best = null;
            if (pointer.magnitude >= deadZone)
            {
                float bestDot = float.MinValue;
                for (int i = 0; i < items.Count; i++)
                {
                    var dot = Vector2.Dot(pointer.normalized, Direction(i));
                    if (items[i] != null && dot > bestDot)
                    {
                        bestDot = dot;
                        best = items[i];
                    }
                }
            }
            SetHighlight(best);
        }

        private void OnEnable()
        {
            pointer = Vector2.zero;
            SetHighlight(null);
        }

        private void Update()
        {
            var look = MainControlsHolder.Controls?.gameplay.Look.ReadValue<Vector2>() ?? Vector2.zero;
            pointer = Vector2.ClampMagnitude(pointer + look, radius);
            Select();
        }

        private Vector2 Direction(int i)
        {
            var angle = 2 * Mathf.PI * i / items.Count;
            return new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
        }

        private void SetHighlight(RadialItem item)
        {
            if (CurrentHighlight != null)
                CurrentHighlight.transform.localScale = Vector3.one;
            CurrentHighlight = item;
            if (item != null)
                item.transform.localScale = Vector3.one * highlightScale;
        }
    }
}
