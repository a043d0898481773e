using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.CharacterScripts.Serpent {
    /// <summary>
    /// A node on the boss' body.
    /// </summary>
    [MonoDoc("Controls a single bone on the serpent boss")]
    public class SerpentNode : HorseBehaviour {
        public bool useTargetUp = true;
        private float targetDistance;

        /// <summary>
        /// Gets the target of the node. This is what the node will always face. 
        /// </summary>
        public Transform Target { get; set; }

        /// <summary>
        /// Gets the index of the node. 
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets the manager for the node.
        /// </summary>
        public SerpentNodeManager Manager { get; set; }

        /// <summary>
        /// Initializes the node. 
        /// </summary>
        public void NodeStart(){
            // The spacing to the target at start is the rest length the node keeps for the rest of
            // play.
            this.targetDistance = Vector3.Distance(transform.position, this.Target.position);
        }

        /// <summary>
        /// Updates the node. 
        /// </summary>
        public void NodeUpdate(){
            // calculate distance offset from the target
            float distanceOffset = Vector3.Distance(transform.position, Target.position) - this.targetDistance;
            // move forward to reduce the distance offset
            transform.position = Vector3.MoveTowards(transform.position, Target.position, distanceOffset);

            // get the direction to face the target
            Vector3 direction = Target.position - transform.position;
            // calculate sine time
            float sineTime = Time.time * this.Manager.sineSpeed + this.Index * this.Manager.indexTimeOffset;
            // get the sine amplitude
            float sineAmplitude =
                this.Manager.amplitudeOverLength.Evaluate(this.Index) * this.Manager.amplitude;
            // calculate sine offset
            float sineOffsetX = Mathf.Sin(sineTime) * sineAmplitude;
            // The vertical sway runs at half the frequency of the horizontal sway, so each node
            // traces a figure-eight path.
            float sineOffsetY = Mathf.Sin(sineTime * 0.5f) * sineAmplitude;
            // add sine offset (left to right)
            transform.position += transform.forward * sineOffsetX;
            // The sway is applied after the facing direction has been measured, so it moves the
            // node without changing where it looks.
            transform.position += transform.up * sineOffsetY;

            // calculate the target up vector
            Vector3 targetUp = useTargetUp 
                ? -Target.forward 
                : CalculateRootUp();
            // calculate target rotation
            Quaternion targetRotation = Quaternion.LookRotation(direction, targetUp);

            // add direction offset to rotation
            targetRotation *= Quaternion.Euler(this.Manager.offset);

            transform.rotation = targetRotation;
        }

        /// <summary>
        /// Calculates the up vector for the root node 
        /// </summary>
        private Vector3 CalculateRootUp(){
            // This only blends a fraction of the way from the node's back direction toward world
            // up each frame, so the correction is gradual.
            return Vector3.Slerp(-transform.forward, Vector3.up, Time.deltaTime * this.Manager.rootUpCorrectSpeed);
        }
    }
}
