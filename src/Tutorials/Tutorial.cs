using UnityEngine;

namespace Tutorials
{
    /// <summary>
    /// Tutorial progress: enabled while the player is in the tutorial, counting its stages.
    /// </summary>
    public class Tutorial : MonoBehaviour
    {
        private static Tutorial active;

        /// <summary>
        /// True while an enabled Tutorial exists.
        /// </summary>
        public static bool InTutorial => active != null;

        /// <summary>
        /// The stage reached, set by the tutorial's flow.
        /// </summary>
        public int CurrentStage { get; set; }

        private void OnEnable() => active = this;

        private void OnDisable()
        {
            if (active == this)
                active = null;
        }
    }
}
