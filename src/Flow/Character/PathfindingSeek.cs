/*
 * Steers along an A* path toward a target by returning the waypoint to move to next. Invoke
 * requests a new path at most once per searchInterval, and only after the previous request has
 * called back. SeekFinished swaps in the result, and FollowPath walks its waypoints against the
 * current position. Until the first path arrives, the raw target is returned.
 */
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using Pathfinding;
using UnityEngine;

namespace Assets.Scripts.Flow.Character
{
  [Category("Character/Pathfinding")]
  public class PathfindingSeek : CallableFunctionNode<Vector3, Seeker, Vector3, Vector3, float, float, bool>
  {
    private float nextSearchTime = 0;
    private bool seekFinished;
    private ABPath path;
    private int waypointIndex;
    private Vector3 goodTarget;

    public override void OnGraphStarted()
    {
      base.OnGraphStarted();
      // Lets the first Invoke after start issue a search at once.
      seekFinished = true;
      nextSearchTime = 0;
      path = null;
    }

    public override Vector3 Invoke(
      Seeker seeker, 
      Vector3 current,
      Vector3 target, 
      float searchInterval, 
      float closeEnoughDistance, 
      bool constrainEndToNode
    )
    {
      if (seekFinished && Time.time > nextSearchTime)
      {
        seeker.startEndModifier.exactEndPoint =
          constrainEndToNode ? StartEndModifier.Exactness.ClosestOnNode : StartEndModifier.Exactness.Original;
        seekFinished = false;
        nextSearchTime = Time.time + searchInterval;
        seeker.StartPath(current, target, SeekFinished);
      }
      if (path == null)
      {
        return target;
      }
      return FollowPath(current, closeEnoughDistance);
    }

    private Vector3 FollowPath(Vector3 current, float closeEnoughDistance)
    {
      var vectorPath = path.vectorPath;
      
      // path was a single point
      if (vectorPath.Count == 1)
      {
        // This edits the path's own list, so later calls see two points and follow index 1.
        vectorPath.Insert(0, current);
      }
      if (waypointIndex >= vectorPath.Count)
      {
        waypointIndex = vectorPath.Count - 1;
      }
      // Index 0 is the path's start, so following begins at 1; after these clamps the index lies
      // between 1 and Count-1.
      if (waypointIndex <= 1)
      {
        waypointIndex = 1;
      }

      // Skips waypoints closer horizontally than closeEnoughDistance, never past the last; e.g.
      // with 0.5, a waypoint 0.3 away (0.09 < 0.25) is passed.
      while (waypointIndex < vectorPath.Count - 1)
      {
        if (VectorMath.SqrDistanceXZ(vectorPath[waypointIndex], current) <
            closeEnoughDistance * closeEnoughDistance)
        {
          waypointIndex++;
        }
        else
        {
          break;
        }
      }
      var targetPoint = vectorPath[waypointIndex];
      goodTarget = targetPoint;
      return targetPoint;
    }

    private void SeekFinished(Path _p)
    {
      var p = (ABPath) _p;
      seekFinished = true;
      p.Claim(this);
      // An error still sets seekFinished, so the next search waits only for the interval, and the
      // previous path stays in use.
      if (p.error)
      {
        p.Release(this);
        Debug.LogWarning("Pathing error: " + p.DebugString(PathLog.Normal));
      }
      else
      {
        if (path != null)
        {
          path.Release(this);
        }
        path = p;
        waypointIndex = 0;
      }
    }
  }
}
