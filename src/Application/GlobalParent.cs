using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.Application {
    
    /// <summary>
    /// Used to store temporary objects that do not belong in the scene.
    /// </summary>
    [MonoDoc("Allows scripts to easily parent stray gameObjects for easier scene management at runtime.")]
    public class GlobalParent : HorseBehaviour {
        private static Transform globalParent;

        /// <summary>
        /// Whichever GlobalParent wakes last takes the static reference.
        /// </summary>
        protected override void Awake(){
            globalParent = transform;
        }

        /// <summary>
        /// Returns the global parent object.
        /// </summary>
        /// <returns></returns>
        public static Transform GetGlobalParent(){
            // This only warns; callers still get null, and GetSubParent will then throw.
            if (globalParent == null){
                Debug.LogWarning("Global Parent was not yet loaded, but an object attempted to get it.");
            }
            return globalParent;
        }

        /// <summary>
        /// Gets a sub parent from the global parent. If it does not exist, it is created.
        /// </summary>
        /// <param name="name">The name of the sub parent.</param>
        /// <returns>The transform of the sub parent.</returns>
        public static Transform GetSubParent(string name){
            Transform globalParent = GetGlobalParent();
            // Find searches direct children by name, so a second call with the same name reuses
            // the existing sub parent.
            Transform subParent = globalParent.Find(name);
            if (subParent == null){
                subParent = new GameObject(name).transform;
                subParent.parent = globalParent;
                subParent.localPosition = Vector3.zero;
            }

            return subParent.transform;
        }

        /// <summary>
        /// Gets/creates the 'Miscellaneous' parent.
        /// </summary>
        /// <returns>The miscellaneous parent.</returns>
        public static Transform GetMiscellaneousParent(){
            return GetSubParent("Miscellaneous");
        }
    }
}
