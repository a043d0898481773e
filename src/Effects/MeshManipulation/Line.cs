using System;
using UnityEngine;

namespace Assets.Scripts.Effects.MeshManipulation
{
    /// <summary>
    /// One tapered segment of a LineGenerator, in world space.
    /// </summary>
    [Serializable]
    public class Line
    {
        public Vector3 startPosition;
        public Vector3 endPosition;
        public float startWidth;
        public float endWidth;
    }
}
