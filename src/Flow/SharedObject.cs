/*
 * Shares one value among all SharedObject nodes of the same T that use the same Group Holder
 * GameObject. When its graph starts, each node adds a callback to a static per-group list. Set
 * stores the value for the group and runs every callback; each callback updates that node's Value
 * and Sender and fires Value Changed. A node that starts after a value was set picks that value up
 * at once.
 */
using System;
using System.Collections.Generic;
using FlowCanvas;
using ParadoxNotion.Design;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Flow
{
  using Flow = FlowCanvas.Flow;

  [Category("Events")]
  public class SharedObject<T> : FlowNode where T : class
  {
    private ValueInput<UnityEngine.GameObject> self;
    private ValueInput<UnityEngine.GameObject> group;
    private ValueInput<T> value;

    private FlowOutput valueChanged;
    private T currentValue;
    private UnityEngine.GameObject sender;
    private Action<Flow, object, UnityEngine.GameObject> share;

    /// <summary>
    /// Static fields of a generic class are separate for each closed type, so nodes with different
    /// T never share a group.
    /// </summary>
    private static Dictionary<UnityEngine.GameObject, List<Action<Flow, object, UnityEngine.GameObject>>> sharing =
      new Dictionary<UnityEngine.GameObject, List<Action<Flow, object, UnityEngine.GameObject>>>();

    private static Dictionary<UnityEngine.GameObject, T> currentValues =
      new Dictionary<UnityEngine.GameObject, T>();

    protected override void RegisterPorts()
    {
      self = AddValueInput<UnityEngine.GameObject>("Self");
      group = AddValueInput<UnityEngine.GameObject>("Group Holder");
      value = AddValueInput<T>("Value");
      AddValueOutput("Value", () => currentValue);
      AddValueOutput("Sender", () => sender);
      AddFlowInput("Set", Set);
      AddFlowInput("Reset", (f) => { currentValue = null; });
      valueChanged = AddFlowOutput("Value Changed");
    }

    public override void OnGraphStarted()
    {
      base.OnGraphStarted();
      if (!sharing.TryGetValue(group.value, out var actions))
      {
        actions = new List<Action<Flow, object, UnityEngine.GameObject>>();
        sharing[group.value] = actions;
      }
      // On a miss TryGetValue leaves currentValue null; on a hit with a non-null value, Value
      // Changed fires immediately while Sender is left as it was.
      if (currentValues.TryGetValue(group.value, out currentValue) && currentValue != null)
      {
        valueChanged.Call(new Flow(1));
      }
      share = (flow, v, s) => {
        currentValue = (T) v;
        sender = s;
        valueChanged.Call(flow);
      };
      actions.Add(share);
    }

    public override void OnGraphStoped()
    {
      base.OnGraphStoped();
      sharing[group.value].Remove(share);
    }

    private void Set(Flow flow)
    {
      // A reference comparison against this node's own copy, so after Reset on this node the same
      // value can be sent again.
      if (value.value == currentValue)
      {
        return;
      }
      currentValues[group.value] = value.value;
      if (sharing.TryGetValue(group.value, out var actions))
      {
        foreach (var action in actions)
        {
          action(flow, value.value, self.value);
        }
      }
    }
  }
}
