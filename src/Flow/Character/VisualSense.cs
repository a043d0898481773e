/*
 * Returns the GameObjects on targetLayers within radius of position that sit inside a view cone
 * around forward. A GameObject is returned only when no blocking collider lies between position
 * and its aim point. The self GameObject is skipped.
 */
using System.Collections.Generic;
using Assets.Scripts.GameCharacter.Helpers;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Character
{
  [Category("Character/Senses")]
  public class VisualSense : CallableFunctionNode<GameObject[], GameObject, Vector3, Vector3, float, float, LayerMask, LayerMask>
  {
    public override GameObject[] Invoke(
      GameObject self, 
      Vector3 position, 
      Vector3 forward,
      float radius,
      float angle,
      LayerMask targetLayers,
      LayerMask blockingLayers
    )
    {
      var results = new List<GameObject>();
      var colliders = Physics.OverlapSphere(
        position,
        radius,
        targetLayers
      );
      foreach (var target in colliders)
      {
        if (target.gameObject == self)
        {
          continue;
        }
        var mark = target.gameObject.GetComponentInChildren<AimTarget>();
        // Aims at an AimTarget in the target's children when there is one, else at the target's
        // transform position.
        var aimPoint = mark == null ? target.transform.position : mark.transform.position; 
        // angle is a half-angle in degrees: with 45, a target 60 degrees off forward is dropped;
        // forward is taken as unit length.
        if (Mathf.Acos(Vector3.Dot((aimPoint - position).normalized, forward)) > angle * Mathf.Deg2Rad)
        {
          continue;
        }
        if (Physics.Linecast(position, aimPoint, blockingLayers))
        {
          continue;
        }
        results.Add(target.gameObject);
      }
      return results.ToArray();
    }
  }
}
