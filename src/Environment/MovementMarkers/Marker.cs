/*
 * Holds the movement settings for one waypoint and exposes them through read-only properties.
 * Arrived reports a subject that has reached the waypoint to both an inspector event and a code
 * event.
 */
using System;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.Environment.MovementMarkers
{
    public class Marker : HorseBehaviour
    {
        /// <summary>
        /// The inspector limits this to 0 to 2.
        /// </summary>
        [SerializeField]
        [Range(0f, 2f)]
        private float smoothness = 1;

        [SerializeField]
        private float timeToNext = 1;

        /// <summary>
        /// The inspector limits this to -1 to 1.
        /// </summary>
        [SerializeField]
        [Range(-1, 1)]
        private float ease;

        [SerializeField]
        private float wait;

        [SerializeField]
        private bool stay;

        [SerializeField]
        private GameObjectEvent onArrive;

        public event Action<GameObject> OnArrive;

        public float TimeToNext
        {
            get { return this.timeToNext; }
        }

        public float Smoothness
        {
            get { return this.smoothness; }
        }

        public float Ease
        {
            get { return this.ease; }
        }

        public float Wait
        {
            get { return this.wait; }
        }

        public bool Stay
        {
            get { return this.stay; }
        }

        public void Arrived(GameObject subject)
        {
            // The serialized inspector event fires first, then the code-subscribed event. The null
            // check skips the code event when nothing has subscribed.
            this.onArrive.Invoke(subject);
            if(this.OnArrive != null)
            {
                this.OnArrive(subject);
            }
        }
    }
}
