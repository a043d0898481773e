/*
 * When the NPC enters a trigger carrying the configured tag, it asks the JumpZone on the trigger's
 * parent for a jump delta along the NPC's facing ray and hands the resulting point to
 * CharacterControllerJumps.
 */
using Assets.Scripts.Environment;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.HorseTags;
using UnityEngine;

namespace Assets.Scripts.NPC
{
  [RequireComponent(typeof(CharacterControllerJumps))]
  public class AutoJump : HorseBehaviour
  {
    [SerializeField] private HorseTag triggerTag;
    private CharacterControllerJumps jumps;

    private void Start()
    {
      jumps = this.GetComponent<CharacterControllerJumps>();
    }

    private void OnTriggerEnter(Collider other)
    {
      if (HorseTagManager.Instance.ObjectHasTag(other.gameObject, triggerTag))
      {
        // The tagged trigger is expected to be a child of an object holding a JumpZone.
        JumpZone jumpZone = other.transform.parent.GetComponent<JumpZone>();
        Vector3 delta;
        Ray ray = new Ray(transform.position, transform.forward);

        if (!jumpZone.GetJumpTargetDelta(other.transform, ray, out delta))
        {
          return;
        }

        jumps.JumpTo(transform.position + delta);
        Debug.DrawRay(transform.position, delta, Color.red, 5f);
      }
    }
  }
}
