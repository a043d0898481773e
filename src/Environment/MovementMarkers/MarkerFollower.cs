using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Environment.MovementMarkers
{
    /// <summary>
    /// Moves its transform along a MarkerPath's spline. Each marker reached gets Arrived, then
    /// holds the follower for its Wait; a Stay marker ends the path there.
    /// </summary>
    public class MarkerFollower : HorseBehaviour
    {
        [SerializeField] private MarkerPath path;
        [SerializeField] private float speed = 1;
        [SerializeField] private bool loop;

        private float time;
        private float wait;
        private bool blocked;
        private Marker current;

        /// <summary>
        /// Velocity of the last move; kept while blocked or waiting, so a blocker keeps probing ahead.
        /// </summary>
        public Vector3 Velocity { get; private set; }

        public bool AtEnd { get; private set; }

        public void SetBlocking(bool blocking) => blocked = blocking;

        public void SetNewPath(MarkerPath newPath)
        {
            path = newPath;
            time = wait = 0;
            current = null;
            AtEnd = false;
        }

        private void Update()
        {
            if (path == null || path.Spline == null || AtEnd || blocked || Time.deltaTime <= 0) return;
            if (wait > 0)
            {
                wait -= Time.deltaTime;
                return;
            }

            time += Time.deltaTime * speed;
            SplineResult result = path.Spline.Evaluate(time);
            Velocity = (result.Position - transform.position) / Time.deltaTime;
            transform.position = result.Position;
            transform.rotation = result.Rotation;

            if (result.Marker != current)
            {
                current = result.Marker;
                wait = current.Wait;
                current.Arrived(gameObject);
                if (current.Stay) AtEnd = true;
            }

            if (result.End)
            {
                if (loop) time = 0;
                else AtEnd = true;
            }
        }
    }
}
