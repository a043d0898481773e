using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.Environment.Fracture
{
    //A shard of debris attached to a fractured object
    //This class is more of a library dedicated to one shard, where it will contain information such as where it is and what direction to push to, and the magnitude of that
    internal class FractureShard
    {
        //The transform of the shard
        private Transform transform;
        //An associated rigidbody belonging to that transform
        private Rigidbody body;
        //The original position of the shard
        private Vector3 origin;

        //The maximum amount of forced applied
        private float forceMax;
        //The maximum distance for force
        private float forceDistance;

        //How far to sink into the ground
        private float hideDistance;
        //Hide position
        private float hideOrigin;

        //New shard container with pre-defined fracture characteristics
        public FractureShard(Rigidbody body, float forceMax, float forceDistance, float hideDistance)
        {
            this.body = body;
            this.forceMax = forceMax;
            this.forceDistance = forceDistance;
            this.hideDistance = hideDistance;
            transform = body.transform;
            origin = transform.localPosition;
        }

        //Put this shard back in its original position
        public void Reset()
        {
            transform.localPosition = origin;
        }

        //Apply a fracture force to the shard at a specific point
        public void Force(Vector3 point, Vector3 force)
        {
            // Force falls off linearly with distance: with forceDistance 4 and forceMax 10, a
            // shard 1 unit from the point gets 7.5, and one at 4 or beyond gets 0.
            float percentage = Mathf.Max(0, GameMath.Map(Vector3.Distance(transform.position, point), 0, forceDistance, forceMax, 0));
            // Impulse mode applies the whole push in one step, so mass matters but the frame time
            // does not.
            body.AddForce(force * percentage, ForceMode.Impulse);
        }

        //Start a hide operation
        public void StartHide()
        {
            // The sink starts from wherever physics left the shard, so this must be called once
            // before any UpdateHide.
            hideOrigin = transform.position.y;
        }

        //Progress an ongoing hide operation
        public void UpdateHide(float time)
        {
            Vector3 position = transform.position;
            // time is expected in 0..1; SmoothStep clamps it, so values past 1 hold the shard at
            // hideDistance below its start.
            position.y = Mathf.SmoothStep(hideOrigin, hideOrigin - hideDistance, time);
            transform.position = position;
        }
    }
}
