/*
 * Aims a held spear at the SpearHandler's target every frame. When Throw is called, it launches
 * one pooled spear along a trajectory from GameMath and then disables itself, which stops the
 * aiming in Update. Start fills the pool with poolSize spear instances, and OnDestroy destroys the
 * pool.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.CharacterScripts.Spear {
    [RequireComponent(typeof(SpearHandler))]
    public class SpearThrower : HorseBehaviour {

        [SerializeField] private float throwAngle;
        [SerializeField] private Transform heldSpear;
        [SerializeField] private GameObject spearPrefab;

        [Header("Pool")]
        [SerializeField] private int poolSize;
        [SerializeField] private float poolUpdateTime;

        [Header("Events")]
        [SerializeField] private UnityEvent onThrow;

        /// <summary>
        /// Object pool fo spears.
        /// </summary>
        private Pool<SpearController> spears;

        private SpearHandler handler;

        protected override void Awake(){
            handler = GetComponent<SpearHandler>();
        }

        /// <summary>
        /// Throws spears in a direction towards the enemy.
        /// </summary>
        public void Throw(){
            // The launch direction comes from the held position, the target position and
            // throwAngle. The spear's initial facing, by contrast, is taken from
            // heldSpear.forward.
            Vector3 direction = GameMath.CalculateTrajectoryVector(heldSpear.position, handler.Target.transform.position, throwAngle);
            SpearController spear = spears.LoadActiveObject(heldSpear.position, heldSpear.forward);
            spear.Throw(direction);
            onThrow.Invoke();
            // This only stops Update's aiming; Throw does not check enabled and can still be
            // called.
            enabled = false;
        }

        // instantiate spears
        private void Start(){
            this.spears = new Pool<SpearController>(poolUpdateTime, true, "Spears - " + name);
            // create all spears
            for (int i = 0; i < poolSize; i++){
                // A poolSize of zero or less leaves the pool empty.
                SpearController spear = spearPrefab.CreateInstance<SpearController>(true);
                this.spears.AddObject(spear);
            }
        }

        private void Update(){
            if (handler.Target == null){
                return;
            }

            Vector3 direction = handler.Target.transform.position - heldSpear.position;
            // The direction is flattened onto the horizontal plane and then tilted up by
            // throwAngle. For a target due north with throwAngle 45, the spear faces halfway
            // between north and straight up.
            direction = Vector3.ProjectOnPlane(direction.normalized, Vector3.up);
            Vector3 forward = Vector3.RotateTowards(direction.normalized, Vector3.up, throwAngle * Mathf.Deg2Rad, 0f);
            heldSpear.forward = forward;
        }

        private void OnDestroy(){
            // The pool only exists once Start has run, so an object destroyed earlier has nothing
            // to clean up.
            if (this.spears != null){
                this.spears.Destroy();
            }
        }
    }
}
