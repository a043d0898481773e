/*
 * Feeds an Animator's speed and turn parameters from how the character actually moves. Update
 * reads flat speed from the MotionAnalyzer and computes turn rate from the change in the analyzed
 * transform's local yaw since the previous frame. It smooths and scales both values and writes
 * them under the configured parameter names. OnDisable zeroes the parameters and the smoothing
 * state.
 */
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Effects
{
    [MonoDoc("Adjusts mecanim speed and angular speed animation based on the physical movement and rotation of a character.")]
    [RequireComponent(typeof(Animator))]
    public class MovementBasedAnimation : HorseBehaviour
    {
        public string mecanimSpeedName = "Speed";
        public string mecanimTurnName = "Direction";

        public float speedScale = 1f;
        public float turnScale = 1f;

        public float speedLerp;
        public float turnLerp;

        public MotionAnalyzer motion;

        private Animator animator;
        private float previousRotY;
        private float previousSpeed;
        private float previousTurn;

        private void Start()
        {
            animator = GetComponent<Animator>();
            // Compared with Unity's ==, so an unassigned serialized reference (a fake null in the
            // editor) also falls back here.
            if (motion == null) motion = GetComponent<MotionAnalyzer>();

            UpdatePrevious();
        }

        private void Update()
        {
            // Frames with no elapsed time are skipped, since the yaw change is divided by
            // deltaTime.
            if (Mathf.Abs(Time.deltaTime) < 0.0001f)
                return;

            float speed = motion.Local.AverageFlatMovePerSecond.magnitude;
            // Turn is in degrees per second. DeltaAngle(current, previous) is previous minus
            // current, wrapped to ±180, so a yaw going from 10 to 15 in 0.02 s gives -250.
            float turn = Mathf.DeltaAngle(motion.transform.localEulerAngles.y, previousRotY) / Time.deltaTime;

            // Mathf.Lerp clamps the factor speedLerp × deltaTime to 1, so large lerp values simply
            // track the raw value.
            speed = Mathf.Lerp(previousSpeed, speed, speedLerp * Time.deltaTime);
            turn = Mathf.Lerp(previousTurn, turn, turnLerp * Time.deltaTime);

            previousSpeed = speed;
            previousTurn = turn;

            animator.SetFloat(mecanimSpeedName, speed * speedScale);
            animator.SetFloat(mecanimTurnName, turn * turnScale);

            // Stored after use so the next frame measures only its own rotation.
            UpdatePrevious();
        }

        private void UpdatePrevious()
        {
            previousRotY = motion.transform.localEulerAngles.y;
        }

        private void OnDisable()
        {
            if (animator == null)
                return;

            animator.SetFloat(mecanimSpeedName, 0);
            animator.SetFloat(mecanimTurnName, 0);
            previousSpeed = 0;
            previousTurn = 0;
        }
    }
}
