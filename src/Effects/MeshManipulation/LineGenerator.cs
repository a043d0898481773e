/*
 * Each entry of lines is drawn as a two-point LineRenderer on its own child object. The children
 * are rebuilt only when the number of lines changes. Nothing updates on its own, so edits to lines
 * show only after the next Recalculate.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Effects.MeshManipulation
{
    /// <summary>
    /// Draws its lines, one child LineRenderer each (made on demand, with this object's material),
    /// when Recalculate is called.
    /// </summary>
    public class LineGenerator : HorseBehaviour
    {
        public Line[] lines = new Line[0];

        private LineRenderer[] renderers = new LineRenderer[0];

        public void Recalculate()
        {
            // With an unchanged count the old children are reused, so a material changed on this
            // object since they were built does not reach them.
            if (renderers.Length != lines.Length)
            {
                foreach (LineRenderer old in renderers)
                {
                    // Unity's Destroy takes effect at the end of the frame, so the old children
                    // still exist next to the new ones until then.
                    Destroy(old.gameObject);
                }

                Renderer own = GetComponent<Renderer>();
                renderers = new LineRenderer[lines.Length];
                for (int i = 0; i < lines.Length; i++)
                {
                    var child = new GameObject("Line " + i);
                    child.transform.SetParent(transform, false);
                    renderers[i] = child.AddComponent<LineRenderer>();
                    if (own != null)
                    {
                        renderers[i].sharedMaterial = own.sharedMaterial;
                    }
                }
            }

            // New LineRenderers use world space by default, so startPosition and endPosition are
            // taken as world coordinates whatever this object's transform is.
            for (int i = 0; i < lines.Length; i++)
            {
                renderers[i].positionCount = 2;
                renderers[i].SetPosition(0, lines[i].startPosition);
                renderers[i].SetPosition(1, lines[i].endPosition);
            }
        }
    }
}
