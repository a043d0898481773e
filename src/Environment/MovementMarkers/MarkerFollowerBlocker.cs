/*
 * Holds a MarkerFollower while a filtered character is in its path. Each Update offsets an overlap
 * test of blockableCollider along the follower's velocity. It calls SetBlocking(true) when a
 * matching collider appears and SetBlocking(false) once that collider is gone. A Platform on this
 * object or a child turns the check off and releases the follower while its surface is touched,
 * and turns it back on on exit.
 */
using Assets.Scripts.Environment.Platforming;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.Environment.MovementMarkers
{
    /// <summary>
    /// Prevents MarkerFollower from colliding with a player by looking ahead
    /// </summary>
    [RequireComponent(typeof(MarkerFollower))]
    public class MarkerFollowerBlocker : HorseBehaviour
    {
        [SerializeField] private LayerMask layermask = 1 << 8;
        [SerializeField] private float checkDistance = 2;
        [SerializeField] private float checkSize = 1.1f;
        [SerializeField] private CharacterFilter filter = CharacterFilter.Player;
        
        [SerializeField] private Collider blockableCollider;

        private MarkerFollower follower;

        private Collider currentBlocker;
        
        private void Start()
        {
            follower = GetComponent<MarkerFollower>();

            Platform platform = GetComponentInChildren<Platform>();
            if (platform != null)
            {
                platform.OnTouchSurface += g =>
                                           {
                                               enabled = false;
                                               follower.SetBlocking(false);
                                           };
                platform.OnExited += g => enabled = true;
            }
        }

        private void Update()
        {
            // The look-ahead doubles while blocked: 2 units while free and 4 while blocked with
            // the default checkDistance. A blocker must therefore back off further before the
            // follower resumes.
            float dist = currentBlocker == null ? checkDistance : checkDistance * 2;
            // A zero velocity normalizes to zero, so a stopped follower checks in place.
            Vector3 checkSpot = follower.Velocity.normalized * dist;

            var colliders = blockableCollider.OverlapCollider(checkSpot, layermask, checkSize);

            foreach (Collider collider in colliders)
            {
                // While the current blocker is still found, blocking continues and other colliders
                // are ignored.
                if (collider == currentBlocker) return;
                if (currentBlocker == null && filter.Matches(collider))
                {
                    currentBlocker = collider;
                    follower.SetBlocking(true);
                    return;
                }
            }

            // Reached only when the current blocker was not found this frame.
            if (currentBlocker != null)
            {
                currentBlocker = null;
                follower.SetBlocking(false);
            }
        }

        private void Reset() => OnValidate();
        
        protected override void OnValidate()
        {
            if (blockableCollider == null)
            {
                Platform p = GetComponentInChildren<Platform>();
                if (p != null) blockableCollider = p.GetComponent<Collider>();
            }
        }
    }
}
