/*
 * Makes a platform bob and tilt like a damped spring when a matching character stands on it. It
 * listens to the Platform's touch and exit events and tracks one current occupant. A touch gives a
 * downward kick and a tilt toward the occupant, limited by a cooldown. Each frame while the
 * platform is occupied, it adds steady downward and tilting force. Update then moves the platform
 * by its vertical and x/z rotational velocities, pulls both back toward zero, and damps them.
 */
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Environment.Platforming
{
    public class WobblyPlatform : HorseBehaviour
    {
        [SerializeField]
        private Platform platform;

        [SerializeField]
        private CharacterFilter filter;

        /// <summary>
        /// Minimum seconds between initial kicks, so rapid repeated touches give only one kick.
        /// </summary>
        [SerializeField]
        private float initialForceCooldown;

        [Header("Vertical")]
        [SerializeField]
        private float verticalCorrect;

        [SerializeField]
        private float verticalInitialForce;

        [SerializeField]
        private float verticalConstantForce;

        [SerializeField]
        private float verticalDamp;

        [Header("Rotation")]
        [SerializeField]
        private float rotationCorrect;

        [SerializeField]
        private float rotationInitialForce;

        [SerializeField]
        private float rotationConstantForce;

        [SerializeField]
        private float rotationDamp;

        [SerializeField]
        private float rotationTolerance;


        /// <summary>
        /// Only one occupant is tracked, and a new matching touch replaces it.
        /// </summary>
        private Transform current;
        private float verticalVelocity;
        private Vector3 rotationVelocity;
        /// <summary>
        /// Time of the last initial kick, compared against initialForceCooldown.
        /// </summary>
        private float previousForceTime;

        protected override void Awake()
        {
            this.platform.OnTouchSurface += this.Enter;
            this.platform.OnExitSurface += this.Exit;
        }

        private void Enter(GameObject other)
        {
            if(!this.filter.Matches(other.GetComponent<Collider>()))
            {
                return;
            }

            this.current = other.transform;
            if(Time.time - this.previousForceTime > this.initialForceCooldown)
            {
                // This sets the velocity instead of adding to it, so the kick replaces any current
                // bounce.
                this.verticalVelocity = -this.verticalInitialForce;
                this.AddRotationalForce(this.rotationInitialForce);
                this.previousForceTime = Time.time;
            }
        }

        private void Exit(GameObject other)
        {
            // Only the tracked occupant clears it, so another character leaving does not stop the
            // push.
            if(this.current == other.transform)
            {
                this.current = null;
            }
        }

        private void Update()
        {
            if(this.current != null)
            {
                Debug.DrawRay(this.current.position, Vector3.up * 10, Color.red);
            }
            if(this.current != null)
            {
                this.Push();
            }
            this.transform.localPosition += Vector3.up * this.verticalVelocity * Time.deltaTime;
            // Spring toward a local y of zero. For example, y 0.2 with verticalCorrect 10 and
            // deltaTime 0.02 adds -0.04 to the velocity.
            this.verticalVelocity += -this.transform.localPosition.y * this.verticalCorrect * Time.deltaTime;
            // Damping as a Lerp fraction: verticalDamp 5 at deltaTime 0.02 removes 10% of the
            // velocity that frame.
            this.verticalVelocity = Mathf.Lerp(this.verticalVelocity, 0, this.verticalDamp * Time.deltaTime);

            this.transform.localEulerAngles += this.rotationVelocity * Time.deltaTime;
            // localEulerAngles reads back in the range 0 to 360, so GetDirectionToZero turns 350
            // into +10 and 10 into -10, always pushing the shorter way back to level.
            this.rotationVelocity.x += this.GetDirectionToZero(this.transform.localEulerAngles.x) * this.rotationCorrect * Time.deltaTime;
            this.rotationVelocity.z += this.GetDirectionToZero(this.transform.localEulerAngles.z) * this.rotationCorrect * Time.deltaTime;
            this.rotationVelocity = Vector3.Lerp(this.rotationVelocity, Vector3.zero, this.rotationDamp * Time.deltaTime);
        }

        /// <summary>
        /// For angles from 0 to 360, angles below 180 give their negation and higher angles give
        /// their distance up to 360. An angle of 0 gives 0.
        /// </summary>
        private float GetDirectionToZero(float angle)
        {
            if(angle > 0 && angle < 180)
            {
                return -angle;
            }
            if(angle > -360 && angle <= -180)
            {
                return angle + 180;
            }
            if(angle > -180 && angle < 0)
            {
                return angle;
            }
            if(angle >= 180 && angle < 360)
            {
                return -(angle - 360);
            }

            return 0;
        }

        private void Push()
        {
            this.verticalVelocity -= this.verticalConstantForce * Time.deltaTime;
            // The constant forces are scaled by deltaTime, unlike the one-off initial kick.
            this.AddRotationalForce(this.rotationConstantForce * Time.deltaTime);
        }

        private void AddRotationalForce(float force)
        {
            var platformTransform = this.platform.transform;
            // The occupant's local position divided by the platform's scale. For example, local x
            // 2 on a platform scaled 4 wide gives 0.5.
            var horizontalOffset = this.current.localPosition.x / platformTransform.localScale.x;
            var depthOffset = this.current.localPosition.z / platformTransform.localScale.z;
            // Depth offset tilts about x, and sideways offset tilts about z with the opposite
            // sign, so the side the occupant stands on dips.
            this.rotationVelocity.x += depthOffset * force;
            this.rotationVelocity.z -= horizontalOffset * force;
        }
    }
}
