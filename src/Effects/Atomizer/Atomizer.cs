using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Effects.Atomizer
{
    public static class Atomizer
    {
        /// <summary>
        /// Breaks target into atoms, one at every vertexRate-th point of its enabled renderers
        /// (the bones of a skinned renderer, else the renderer's own position), places the effect
        /// at point and plays it on them. onDone runs when the effect ends.
        /// </summary>
        public static AtomizerEffect Atomize(GameObject target, AtomizerEffect effect, Action onDone, Vector3 point, int vertexRate)
        {
            var atoms = new List<Vector3>();
            int index = 0;
            foreach (Renderer renderer in target.GetComponentsInChildren<Renderer>())
            {
                if (!renderer.enabled)
                {
                    continue;
                }

                SkinnedMeshRenderer skinned = renderer as SkinnedMeshRenderer;
                Transform[] points = skinned != null && skinned.bones.Length > 0 ? skinned.bones : new[] { renderer.transform };
                foreach (Transform vertex in points)
                {
                    if (vertex != null && index++ % Mathf.Max(1, vertexRate) == 0)
                    {
                        atoms.Add(vertex.position);
                    }
                }
            }

            effect.transform.position = point;
            effect.Play(atoms, onDone);
            return effect;
        }
    }
}
