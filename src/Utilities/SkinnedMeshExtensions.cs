/*
 * Rebinds a skinned mesh to another skeleton by swapping each bone of the source renderer for the
 * same-named transform under skeletonRoot.
 */
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Utilities
{
    public static class SkinnedMeshExtensions
    {
        /// <summary>
        /// New object under skeletonRoot whose SkinnedMeshRenderer copies the source's mesh and
        /// materials, its bones mapped by name onto the skeleton.
        /// </summary>
        public static GameObject AddSkinnedMeshTo(this GameObject source, Transform skeletonRoot)
        {
            // Includes inactive transforms and skeletonRoot itself. When a name repeats, the first
            // in hierarchy order wins, so duplicates do not make ToDictionary throw.
            var skeleton = skeletonRoot.GetComponentsInChildren<Transform>(true).GroupBy(t => t.name).ToDictionary(g => g.Key, g => g.First());
            // Only the first SkinnedMeshRenderer found is copied; with none, from is null and the
            // lines below throw.
            SkinnedMeshRenderer from = source.GetComponentInChildren<SkinnedMeshRenderer>(true);
            var target = new GameObject(source.name);
            target.transform.SetParent(skeletonRoot, false);
            SkinnedMeshRenderer to = target.AddComponent<SkinnedMeshRenderer>();
            to.sharedMesh = from.sharedMesh;
            to.sharedMaterials = from.sharedMaterials;
            // A missing or unmatched source bone maps to null, leaving an empty slot at the same
            // index in bones.
            Transform Map(Transform bone) => bone != null && skeleton.TryGetValue(bone.name, out Transform mapped) ? mapped : null;
            to.bones = from.bones.Select(Map).ToArray();
            // An unmatched or missing root bone falls back to skeletonRoot.
            to.rootBone = Map(from.rootBone) ?? skeletonRoot;
            return target;
        }
    }
}
