// Stand-in for FlowCanvas.Nodes (ParadoxNotion): event and flow-control node bases, and simplex nodes whose Invoke method becomes ports.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NodeCanvas.Framework;
using UnityEngine;

namespace FlowCanvas.Nodes
{
    public abstract class FlowControlNode : FlowNode
    {
    }

    public abstract class EventNode : FlowNode
    {
    }

    // The "On Update" event: calls flow output "Out" each frame the graph is updated.
    public class UpdateEvent : EventNode, IUpdatable
    {
        private FlowOutput output;

        protected override void RegisterPorts() => output = AddFlowOutput("Out");

        public void Update() => output.Call(new Flow(1));
    }

    public abstract class EventNode<T> : EventNode where T : Component
    {
        public BBParameter<T> target = new BBParameter<T>();
        private MessageForwarder forwarder;

        // Unity messages of the target's GameObject to hand to this node's methods of the same name.
        protected virtual string[] GetTargetMessageEvents() => null;

        public override void OnGraphStarted()
        {
            if (target.value == null && graph.agent != null)
            {
                target.value = graph.agent.GetComponent<T>();
            }
            string[] messages = GetTargetMessageEvents();
            if (messages != null && target.value != null)
            {
                GameObject go = target.value.gameObject;
                forwarder = go.GetComponent<MessageForwarder>() ?? go.AddComponent<MessageForwarder>();
                forwarder.listeners.Add((this, messages));
            }
        }

        public override void OnGraphStoped()
        {
            forwarder?.listeners.RemoveAll(l => l.node == this);
            forwarder = null;
        }
    }

    // Added to an event node's target: receives the target's Unity messages and calls the listening nodes' methods by name.
    internal class MessageForwarder : MonoBehaviour
    {
        [NonSerialized]
        internal readonly List<(Node node, string[] messages)> listeners = new List<(Node node, string[] messages)>();

        private void Forward(string message, object arg)
        {
            foreach ((Node node, string[] messages) in listeners.ToArray())
            {
                if (Array.IndexOf(messages, message) >= 0)
                {
                    node.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?.Invoke(node, BindingFlags.DoNotWrapExceptions, null, new[] { arg }, null);
                }
            }
        }

        private void OnTriggerEnter(Collider other) => Forward(nameof(OnTriggerEnter), other);

        private void OnTriggerStay(Collider other) => Forward(nameof(OnTriggerStay), other);

        private void OnTriggerExit(Collider other) => Forward(nameof(OnTriggerExit), other);

        private void OnCollisionEnter(Collision collision) => Forward(nameof(OnCollisionEnter), collision);

        private void OnCollisionStay(Collision collision) => Forward(nameof(OnCollisionStay), collision);

        private void OnCollisionExit(Collision collision) => Forward(nameof(OnCollisionExit), collision);
    }

    public abstract class SimplexNode : FlowNode
    {
        protected sealed override void RegisterPorts() => OnRegisterPorts(this);

        protected virtual void OnRegisterPorts(FlowNode node)
        {
        }
    }

    // Base of the simplex nodes: one value input per parameter of the node's Invoke method, named after the parameter.
    public abstract class InvocationNode : SimplexNode
    {
        private ValueInput[] arguments;

        protected MethodInfo Method => GetType().GetMethod("Invoke");

        protected void AddArguments(FlowNode node) =>
            arguments = Method.GetParameters().Select(p => node.AddValueInput(p.Name, p.ParameterType)).ToArray();

        protected object Run() => Method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, arguments.Select(a => a.objectValue).ToArray(), null);
    }

    // Flow input "In" reads the arguments, invokes, then calls flow output "Out"; a function's last result is the value output "Value".
    public abstract class CallableNode : InvocationNode
    {
        private object result;

        protected override void OnRegisterPorts(FlowNode node)
        {
            FlowOutput output = node.AddFlowOutput("Out");
            AddArguments(node);
            node.AddFlowInput("In", f =>
            {
                result = Run();
                output.Call(f);
            });
            if (Method.ReturnType != typeof(void))
            {
                node.AddValueOutput("Value", Method.ReturnType, () => result);
            }
        }
    }

    public abstract class CallableActionNode<T1> : CallableNode
    {
        public abstract void Invoke(T1 a);
    }

    public abstract class CallableActionNode<T1, T2> : CallableNode
    {
        public abstract void Invoke(T1 a, T2 b);
    }

    public abstract class CallableActionNode<T1, T2, T3> : CallableNode
    {
        public abstract void Invoke(T1 a, T2 b, T3 c);
    }

    public abstract class CallableActionNode<T1, T2, T3, T4, T5> : CallableNode
    {
        public abstract void Invoke(T1 a, T2 b, T3 c, T4 d, T5 e);
    }

    public abstract class CallableFunctionNode<TResult, T1, T2> : CallableNode
    {
        public abstract TResult Invoke(T1 a, T2 b);
    }

    public abstract class CallableFunctionNode<TResult, T1, T2, T3> : CallableNode
    {
        public abstract TResult Invoke(T1 a, T2 b, T3 c);
    }

    public abstract class CallableFunctionNode<TResult, T1, T2, T3, T4> : CallableNode
    {
        public abstract TResult Invoke(T1 a, T2 b, T3 c, T4 d);
    }

    public abstract class CallableFunctionNode<TResult, T1, T2, T3, T4, T5, T6> : CallableNode
    {
        public abstract TResult Invoke(T1 a, T2 b, T3 c, T4 d, T5 e, T6 f);
    }

    public abstract class CallableFunctionNode<TResult, T1, T2, T3, T4, T5, T6, T7> : CallableNode
    {
        public abstract TResult Invoke(T1 a, T2 b, T3 c, T4 d, T5 e, T6 f, T7 g);
    }

    // No flow ports: reading the value output "Value" invokes with the current arguments.
    public abstract class PureFunctionNode<TResult, T1> : InvocationNode
    {
        public abstract TResult Invoke(T1 a);

        protected override void OnRegisterPorts(FlowNode node)
        {
            AddArguments(node);
            node.AddValueOutput("Value", () => (TResult)Run());
        }
    }

    // Flow input "In" runs Invoke's routine as a coroutine on the graph's agent (ignored while one runs),
    // calling "Start" when it begins, "Update" after each step and "Finish" when it ends; stopping the graph stops it.
    public abstract class LatentNode : InvocationNode
    {
        private Coroutine routine;
        private bool running;

        protected override void OnRegisterPorts(FlowNode node)
        {
            FlowOutput start = node.AddFlowOutput("Start");
            FlowOutput update = node.AddFlowOutput("Update");
            FlowOutput finish = node.AddFlowOutput("Finish");
            AddArguments(node);
            node.AddFlowInput("In", f =>
            {
                if (!running)
                {
                    running = true;
                    routine = ((MonoBehaviour)graph.agent).StartCoroutine(Steps(f, start, update, finish));
                }
            });
        }

        private IEnumerator Steps(Flow f, FlowOutput start, FlowOutput update, FlowOutput finish)
        {
            var steps = (IEnumerator)Run();
            start.Call(f);
            while (steps.MoveNext())
            {
                update.Call(f);
                yield return steps.Current;
            }
            running = false;
            finish.Call(f);
        }

        public override void OnGraphStoped()
        {
            if (running)
            {
                ((MonoBehaviour)graph.agent).StopCoroutine(routine);
                running = false;
            }
        }
    }

    public abstract class LatentActionNode<T1, T2, T3, T4> : LatentNode
    {
        public abstract IEnumerator Invoke(T1 a, T2 b, T3 c, T4 d);
    }
}
