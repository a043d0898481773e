/*
 * Returns the magnitude of the target MotionAnalyzer's local AverageFlatMovePerSecond, scaled by
 * the multiplier.
 */
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.HorseLibs;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Character.Maneuvers
{
  [Category("Character/Maneuvers")]
  public class MatchTargetSpeed : CallableFunctionNode<float, GameObject, float>
  {
    public override float Invoke(GameObject target, float multiplier)
    {
      return target.GetComponent<MotionAnalyzer>().Local.AverageFlatMovePerSecond.magnitude * multiplier;
    }
  }
}
