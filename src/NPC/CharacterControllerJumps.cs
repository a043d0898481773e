/*
 * Moves a character controller along a parabolic jump to a target point. JumpTo turns toward the
 * target and starts JumpSequence, which switches off gravity and the AI, plays the jump trigger
 * and runs JumpMotion. After at least minimumJumpTime it waits for walkable ground, then plays the
 * landing and restores gravity and AI. JumpMotion adds movement only while the jumping flag is
 * set, so clearing the flag ends it.
 */
using System.Collections;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.StatLoading;
using Assets.Scripts.Utilities.Extensions;
using FlowCanvas;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.NPC
{
  [RequireComponent(typeof(CharacterMover))]
  [RequireComponent(typeof(MotionAnalyzer))]
  [RequireComponent(typeof(FlatGroundTester))]
  [RequireComponent(typeof(CharacterController))]
  public class CharacterControllerJumps : HorseBehaviour
  {
    [SerializeField] private string mecanimJump;
    [SerializeField] private string mecanimLand;
    [SerializeField] private float minimumJumpTime;
    [SerializeField] private Stat jumpSpeedStat;
    [SerializeField] private Animator animator;
    [SerializeField] private FlowScriptController ai;
    [SerializeField] private float heightFactor;
    [SerializeField] private UnityEvent onJump;
    [SerializeField] private UnityEvent onLand;
    [CompRef] private Stats stats;
    private CharacterMover mover;
    private FlatGroundTester flatGroundTester;
    private TiltByVerticalVelocity tilter;
    private StatValue jumpSpeed;
    private bool jumping;

    private void Start()
    {
      jumpSpeed = stats.Get(jumpSpeedStat);
      mover = GetComponent<CharacterMover>();
      flatGroundTester = GetComponent<FlatGroundTester>();
      tilter = GetComponentInChildren<TiltByVerticalVelocity>();
    }

    public void JumpTo(Vector3 target)
    {
      // A second jump request during a jump is ignored, before turning, so two motion coroutines
      // never stack.
      if (jumping)
      {
        return;
      }

      // Facing uses only the horizontal direction, so the character does not pitch toward a higher
      // or lower target.
      Vector3 facingTarget = target.SetY(transform.position.y);
      transform.rotation = Quaternion.LookRotation(facingTarget - transform.position);
      StartCoroutine(JumpSequence(target));
    }

    private IEnumerator JumpSequence(Vector3 target)
    {
      onJump.Invoke();
      animator.SetTrigger(mecanimJump);
      mover.SetGravity(false);
      ai.enabled = false;
      // This is set before JumpMotion starts, because that loop runs only while jumping is true.
      jumping = true;

      if (tilter != null)
      {
        tilter.SetActive(true);
      }

      StartCoroutine(JumpMotion(target));
      yield return new WaitForSeconds(minimumJumpTime);

      while (!flatGroundTester.OnWalkable)
      {
        yield return null;
      }

      animator.SetTrigger(mecanimLand);
      onLand.Invoke();
      mover.SetGravity(true);
      ai.enabled = true;
      jumping = false;

      if (tilter != null)
      {
        tilter.SetActive(false);
      }
    }

    private IEnumerator JumpMotion(Vector3 target)
    {
      float dist = Vector3.Distance(transform.position, target);
      // Flight time is distance over jump speed. For example, 10 units at speed 5 gives 2 seconds,
      // and heightFactor 0.5 gives a height of 5 and k = 5 / 1² = 5.
      float time = dist / jumpSpeed;
      float height = dist * heightFactor;
      float k = height / Mathf.Pow(time / 2, 2);
      float x = 0;
      float y = 0;

      while (jumping)
      {
        Vector3 vel = Vector3.zero;
        vel += transform.forward * jumpSpeed * Time.deltaTime;
        // Height follows y = -k x (x - time), which is zero at takeoff and at time and peaks at
        // height when x is time/2; with k 5 and time 2, x = 1 gives 5. Only the change since the
        // last frame is added.
        float newY = -k * (x - time) * x;
        float deltaY = newY - y;
        y = newY;
        x += Time.deltaTime;
        vel.y = deltaY;
        mover.AddMove(vel);
        yield return null;
      }
    }
  }
}
