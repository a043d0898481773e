/*
 * Builds a Spliner from this object's children, in sibling order, when the component wakes. Each
 * child becomes a Marker and receives the component if it lacks one.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Environment.MovementMarkers
{
    /// <summary>
    /// Defines a set of markers that a MarkerFollower can trail.
    /// May not be exactly followed, as it implements a cubic spline.
    /// </summary>
    public class MarkerPath : HorseBehaviour
    {
        [SerializeField] private bool draw = true;
        [SerializeField] private bool autoClose;
        [SerializeField] private MarkerOrientation orientation = MarkerOrientation.Marker;
        [SerializeField] private RotationMode interpolation;
        
        public Spliner Spline { get; private set; }

        private Marker[] markerCache;
        
        protected override void Awake()
        {
            // The spline is built once, so children added or reordered later do not change its
            // marker list.
            Spline = new Spliner(GetMarkers(), autoClose, orientation, interpolation);
        }

        private Marker[] GetMarkers()
        {
            // The cache is rebuilt only when the child count changes; a reorder that keeps the
            // count reuses the old array.
            if (markerCache == null || markerCache.Length != transform.childCount)
            {
                markerCache = new Marker[transform.childCount];
                for (int i = 0; i < markerCache.Length; i++)
                {
                    Transform t = transform.GetChild(i);
                    Marker marker = t.GetComponent<Marker>();
                    if (marker == null)
                        marker = t.gameObject.AddComponent<Marker>();
                    markerCache[i] = marker;
                }
            }

            return markerCache;
        }
    }
}
