/*
 * Replaces this object's mesh with one picked from meshes each time the event is triggered.
 */
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    [RequireComponent(typeof(MeshFilter))]
    public class SetRandomMesh : InteractionEvent
    {
        /// <summary>Possible meshes to select from</summary>
        public Mesh[] meshes;

        public void Trigger()
        {
            InvokeEvent(() =>
            {
                // The int overload of Random.Range excludes the maximum, so the index stays
                // between 0 and Length - 1.
                int index = Random.Range(0, meshes.Length);
                Mesh chosen = meshes[index];
                GetComponent<MeshFilter>().mesh = chosen;
            });
        }
    }
}
