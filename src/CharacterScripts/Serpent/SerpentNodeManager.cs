/*
 * Chains the serpent's bone nodes so each one follows the node before it, with the first following
 * initialTarget, and updates them all from one Update so they move in array order. Start gives
 * every node its target, index and this manager, then lets it record its starting distance. Each
 * frame, unless the game is paused, the nodes update front to back. The public tuning fields are
 * read by the nodes during every update.
 */
using Assets.Scripts.GameTime;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.CharacterScripts.Serpent {
    /// <summary>
    /// Manages nodes on a the boss
    /// </summary>
    [MonoDoc("Assigns indexes to each bone of the serpent boss, and ensures they all update in the correct order.")]
    public class SerpentNodeManager : HorseBehaviour {
        public SerpentNode[] nodes;
        public Transform initialTarget;
        public Vector3 offset;
        public float indexTimeOffset;
        public float sineSpeed;
        public float amplitude;
        /// <summary>
        /// The nodes evaluate this curve at their raw index (0, 1, 2, …), not at a 0–1 fraction.
        /// The curve's x axis therefore counts nodes; with 10 nodes the tail samples x = 9.
        /// </summary>
        public AnimationCurve amplitudeOverLength;
        public float rootUpCorrectSpeed;

        /// <summary>
        /// Gets a reference to the amplitude
        /// </summary>
        public float Amplitude{
            get => this.amplitude;
            set => this.amplitude = value;
        }

        private void Start(){
            // initialize nodes
            for (int i = 0; i < this.nodes.Length; i++){
                SerpentNode node = this.nodes[i];
                // first node targets the initial target
                if (i == 0){
                    node.Target = this.initialTarget;
                } else{
                    node.Target = this.nodes[i - 1].transform;
                }

                node.Index = i;
                node.Manager = this;
                // NodeStart measures the distance to Target, so Target has to be assigned before
                // this call.
                node.NodeStart();
            }
        }

        private void Update(){
            if (Pause.IsPaused){
                return;
            }
            
            // update nodes
            foreach (SerpentNode node in this.nodes){
                // Front-to-back order means each node chases the position its predecessor has
                // already reached this frame, which keeps the spacing set in NodeStart.
                node.NodeUpdate();
            }
        }
    }
}
