/*
 * Turns an ordered set of markers into a timed path and samples it. Each entry's start time is the
 * sum of the preceding TimeToNext values, and its rotation is fixed at construction. Both ends are
 * padded with a repeated entry so every segment has a neighbour on each side. Evaluate finds the
 * segment for a time, eases the interpolant, and combines a Hermite position, a squad or slerp
 * rotation and a lerped scale.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.Environment.MovementMarkers
{
    public class Spliner
    {
        /// <summary>
        /// The end padding repeats the last entry, so this is the last marker's start time: 3 for
        /// TimeToNext values 1, 2, 3, or 6 with autoClose.
        /// </summary>
        public float EndTime => markers[markers.Count - 1].Time;
        
        private readonly List<MarkerData> markers;

        private readonly RotationMode rotationMode;
        
        public Spliner(Marker[] points, bool autoClose, MarkerOrientation mode, RotationMode rotationMode)
        {
            markers = new List<MarkerData>();
            this.rotationMode = rotationMode;

            float t = 0;
            int i;
            // i is declared outside the loop so that it equals points.Length afterwards, which the
            // closing step uses to reach the last marker.
            for (i = 0; i < points.Length; i++)
            {
                Marker marker = points[i];
                Quaternion rot = GetMarkerRotation(points, i, mode);
                
                markers.Add(new MarkerData(marker, rot, t));
                t += marker.TimeToNext;
            }
            
            // Add a closing marker if needed
            if (autoClose)
            {
                // The closing entry reuses the first marker, so the path returns to that marker's
                // position.
                Marker marker = points[0];

                Quaternion rot = mode == MarkerOrientation.Marker 
                    ? points[0].transform.rotation
                    : Quaternion.LookRotation(points[0].transform.position - points[i - 1].transform.position, points[i-1].transform.up);
                markers.Add(new MarkerData(marker, rot, t));
            }

            // Both pads reuse the same MarkerData: times 0, 1, 3 become [0, 0, 1, 3, 3]. An empty
            // points array makes markers[0] throw.
            markers.Insert(0, markers[0]); // We need one preceding point
            markers.Add(markers[markers.Count - 1]); // We need one pointless end control point
        }

        private Quaternion GetMarkerRotation(Marker[] points, int c, MarkerOrientation mode)
        {
            Marker marker = points[c];
            switch (mode)
            {
                case MarkerOrientation.Marker:
                    return marker.transform.rotation;
                case MarkerOrientation.FollowPath:
                    // Don't run out of bounds
                    if (c == points.Length - 1) return marker.transform.rotation;

                    return Quaternion.LookRotation(points[c + 1].transform.position - points[c].transform.position, points[c].transform.up);
                default:
                    throw new NotImplementedException();
            }
        }

        public SplineResult Evaluate(float time)
        {
            bool end = false;
            // This is the last real marker's time. Later times clamp to it and set end; exactly
            // this time does not set end.
            float e = markers[markers.Count - 2].Time;
            if (time > e)
            {
                end = true;
                time = e;
            }
            
            // Find the control point to start with
            int i;
            // Stopping at Count - 2 keeps idxFirst + 2 inside the list. With [0, 0, 1, 3, 3], time
            // 0.5 breaks at i = 2 and selects segment 0 to 1, while time 2 runs out at i = 3 and
            // selects segment 1 to 3, giving inter 0.5.
            for (i = 1; i < markers.Count - 2; i++)
            {
                if (markers[i].Time > time) break;
            }
            int idxFirst = i - 1;
            
            // Calculate the interpolant
            float inter;
            {
                inter = (time - markers[idxFirst].Time) / (markers[idxFirst + 1].Time - markers[idxFirst].Time);
                int easeIdx = Mathf.Min(idxFirst + 1, markers.Count - 1);
                // Blends linear t toward t squared, weighted by the start marker's Ease minus the
                // end marker's. A difference of 1 gives t squared (0.25 at t = 0.5), -1 gives 2t
                // minus t squared (0.75), and equal eases stay linear.
                float interA = inter;
                float interB = inter * inter;
                inter = Mathf.LerpUnclamped(interA, interB, markers[idxFirst].Marker.Ease -
                                                            markers[easeIdx].Marker.Ease);
            }
            
            Vector3 pos = GetHermiteInternal(idxFirst, inter);
            Quaternion rot = GetSquad(idxFirst, inter);
            Vector3 scale = GetScale(idxFirst, inter);
            
            // At the clamped end the last entry's marker is reported; otherwise the segment's
            // start marker is reported.
            int markerIdx = end ? markers.Count - 1 : idxFirst;
            return new SplineResult(pos, rot, scale, markers[markerIdx].Marker, end);
        }

        private Quaternion GetSquad(int idxFirstPoint, float t)
        {
            Quaternion q0 = markers[idxFirstPoint - 1].Rotation;
            Quaternion q1 = markers[idxFirstPoint].Rotation;
            Quaternion q2 = markers[idxFirstPoint + 1].Rotation;
            Quaternion q3 = markers[idxFirstPoint + 2].Rotation;
            
            // Squad intermediates come from each rotation's neighbours. Any mode other than Squad
            // ignores them and slerps from q1 to q2.
            Quaternion s1 = GameMath.GetSquadIntermediate(q0, q1, q2);
            Quaternion s2 = GameMath.GetSquadIntermediate(q1, q2, q3);

            return rotationMode switch
            {
                RotationMode.Squad => GameMath.GetQuatSquad(t, q1, q2, s1, s2),
                _ => Quaternion.Slerp(q1, q2, t)
            };
        }
        
        private Vector3 GetScale(int idxFirstPoint, float t)
        {
            MarkerData pt1 = markers[idxFirstPoint];
            MarkerData pt2 = markers[idxFirstPoint + 1];
            // Scales are read live from the marker transforms. Vector3.Lerp clamps t, so an eased
            // value outside 0 to 1 cannot overshoot.
            return Vector3.Lerp(pt1.Marker.transform.lossyScale, pt2.Marker.transform.lossyScale, t);
        }

        private Vector3 GetHermiteInternal(int idxFirstPoint, float t)
        {
            float tt = t * t;
            float ttt = tt * t;

            Vector3 pos0 = markers[idxFirstPoint - 1].Position;
            Vector3 pos1 = markers[idxFirstPoint].Position;
            Vector3 pos2 = markers[idxFirstPoint + 1].Position;
            Vector3 pos3 = markers[idxFirstPoint + 2].Position;
            
            const float tension = 0.5f;

            int vertexTwo = Mathf.Min(idxFirstPoint + 1, markers.Count - 1);
            
            // Get Tangents
            Vector3 tan1 = tension * (pos2 - pos0) * markers[idxFirstPoint].Marker.Smoothness;
            Vector3 tan2 = tension * (pos3 - pos1) * markers[vertexTwo].Marker.Smoothness;

            // With the Hermite basis, t = 0 yields pos1 and t = 1 yields pos2, so the curve passes
            // through every marker. At t = 0.5 the weights are 0.5, 0.5, 0.125 and -0.125.
            float h1 = 2f * ttt - 3f * tt + 1f;
            float h2 = -2f * ttt + 3f * tt;
            float h3 = ttt - 2f * tt + t;
            float h4 = ttt - tt;

            return h1 * pos1 + h2 * pos2 + h3 * tan1 + h4 * tan2;
        }
        
        /// <summary>
        /// Data of a marker on the spline
        /// </summary>
        public class MarkerData
        {
            public readonly Marker Marker;
            public Quaternion Rotation;
            public readonly float Time;

            public Vector3 Position => Marker.transform.position;

            public MarkerData(Marker marker, Quaternion rot, float time)
            {
                Marker = marker;
                Rotation = rot;
                Time = time;
            }
        }
    }

    /// <summary>
    /// Data of a single spline interplolation tick
    /// </summary>
    public readonly struct SplineResult
    {
        public readonly Vector3 Position;
        public readonly Quaternion Rotation;
        public readonly Vector3 Scale;
        public readonly Marker Marker;
        /// <summary>
        /// True only when Evaluate was given a time past the last marker's time.
        /// </summary>
        public readonly bool End;

        public SplineResult(Vector3 position, Quaternion rotation, Vector3 scale, Marker marker, bool end)
        {
            Position = position;
            Rotation = rotation;
            Marker = marker;
            End = end;
            Scale = scale;
        }
    }
}
