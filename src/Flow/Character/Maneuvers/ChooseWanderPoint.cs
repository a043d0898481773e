/*
 * Picks a random reachable spot near a start point for a character to wander to. It samples
 * offsets from startPoint scaled by radius until one passes IsValidPoint. A passing point needs a
 * clear head-height path, ground within step height and a close A* graph node. The chosen point is
 * snapped to the ground below it and lifted half a unit.
 */
using Assets.Scripts.Utilities.Extensions;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Character.Maneuvers
{
  [Category("Character/Maneuvers")]
  public class ChooseWanderPoint : CallableFunctionNode<Vector3, Vector3, float, float, float, LayerMask, float>
  {
    public override Vector3 Invoke(Vector3 startPoint, float radius, float headHeight,
      float headRadius,
      LayerMask worldLayerMask, float maxStepHeight)
    {
      var point = Vector3.zero;
      var count = 0;
      do
      {
        point = startPoint + Random.insideUnitCircle.x0y() * radius;
        Debug.DrawLine(startPoint, point, Color.red, 5);
        // Post-increment makes the 52nd sample bail out, so at most 51 candidates are tested; the
        // fallback is startPoint without the half-unit lift.
        if (count++ > 50)
        {
          Debug.LogError("Unable to find wander point!");
          return startPoint;
        }
      }
      while (!IsValidPoint(point, startPoint, headHeight, headRadius, worldLayerMask, maxStepHeight));
      Debug.DrawLine(startPoint, point, Color.green, 5);
      point = Navigate(point);
      return point + Vector3.up * 0.5f;
    }

    private bool IsValidPoint(Vector3 point, Vector3 startPoint, float headHeight, float radius,
      LayerMask layerMask, float stepHeight)
    {
      var eyeLevel = startPoint + Vector3.up * headHeight;
      var diff = point - startPoint;
      if (Physics.SphereCast(eyeLevel, radius, diff, out _, diff.magnitude, layerMask))
      {
        return false;
      }
      // The ray starts stepHeight above the point and runs 2*stepHeight, so ground must lie within
      // stepHeight above or below.
      if (!Physics.Raycast(point + Vector3.up * stepHeight, Vector3.down, stepHeight*2, layerMask))
      {
        return false;
      }
      if (AstarPath.active == null)
      {
        return false;
      }
      var nearest = AstarPath.active.GetNearest(point);
      if (nearest.node == null)
      {
        return false;
      }
      // Rejects points more than 0.1 units horizontally from the nearest node's clamped position.
      if (Vector2.Distance(nearest.clampedPosition.xz(), point.xz()) > 0.1f)
      {
        return false;
      }
      if (Mathf.Abs(nearest.clampedPosition.y - point.y) > stepHeight)
      {
        return false;
      }
      return true;
    }

    private Vector3 Navigate(Vector3 point)
    {
      if (Physics.Raycast(point, Vector3.down, out var hit))
      {
        point = hit.point;
      }
      return point;
    }
  }
}
