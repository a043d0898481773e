using System;
using UnityEngine;

namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// Copies the chosen parts of one transform's pose onto another.
    /// </summary>
    [Serializable]
    public class TransformInheritor
    {
        public bool position = true;
        public bool rotation = true;
        public bool scale;

        public void ApplyTransform(Transform target, Transform source)
        {
            if (position) target.position = source.position;
            if (rotation) target.rotation = source.rotation;
            if (scale) target.localScale = source.localScale;
        }
    }
}
