// Stand-in for FlowCanvas (ParadoxNotion): flow nodes with named flow and value ports, the flow graph and the component that runs it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NodeCanvas.Framework;
using UnityEngine;

namespace FlowCanvas
{
    public struct Flow
    {
        public int ticks;

        public Flow(int ticks)
        {
            this.ticks = ticks;
        }
    }

    public delegate void FlowHandler(Flow f);

    public delegate T ValueHandler<T>();

    public abstract class Port
    {
        public FlowNode node { get; internal set; }

        public string name { get; internal set; }
    }

    public class FlowInput : Port
    {
        internal FlowHandler handler;
    }

    public class FlowOutput : Port
    {
        internal readonly List<FlowInput> targets = new List<FlowInput>();

        // Runs every connected input in turn, each to completion, before returning.
        public void Call(Flow f)
        {
            foreach (FlowInput target in targets.ToArray())
            {
                target.handler(f);
            }
        }
    }

    public abstract class ValueInput : Port
    {
        public ValueOutput source { get; internal set; }

        internal abstract BBParameter parameter { get; set; }

        public abstract object objectValue { get; set; }
    }

    // Reads the connected output on every access, else its inline value (which may be bound to a blackboard variable).
    public class ValueInput<T> : ValueInput
    {
        public BBParameter<T> serializedValue = new BBParameter<T>();

        internal override BBParameter parameter
        {
            get => serializedValue;
            set => serializedValue = (BBParameter<T>)value;
        }

        public T value
        {
            get => source == null ? serializedValue.value : source is ValueOutput<T> typed ? typed.getter() : Values.To<T>(source.objectValue);
            set => serializedValue.value = value;
        }

        public override object objectValue
        {
            get => value;
            set => this.value = Values.To<T>(value);
        }
    }

    public abstract class ValueOutput : Port
    {
        public abstract object objectValue { get; }
    }

    public class ValueOutput<T> : ValueOutput
    {
        internal ValueHandler<T> getter;

        public T value => getter();

        public override object objectValue => getter();
    }

    public abstract class FlowNode : Node
    {
        private Dictionary<string, Port> inputs;
        private Dictionary<string, Port> outputs;

        protected abstract void RegisterPorts();

        internal override void Init()
        {
            if (inputs == null)
            {
                inputs = new Dictionary<string, Port>();
                outputs = new Dictionary<string, Port>();
                RegisterPorts();
            }
        }

        private T Add<T>(Dictionary<string, Port> ports, string name, T port) where T : Port
        {
            port.node = this;
            port.name = name;
            ports[name] = port;
            return port;
        }

        public FlowInput AddFlowInput(string name, FlowHandler handler) => Add(inputs, name, new FlowInput { handler = handler });

        public FlowOutput AddFlowOutput(string name) => Add(outputs, name, new FlowOutput());

        public ValueInput<T> AddValueInput<T>(string name) => Add(inputs, name, new ValueInput<T>());

        public ValueInput AddValueInput(string name, Type type) =>
            Add(inputs, name, (ValueInput)Activator.CreateInstance(typeof(ValueInput<>).MakeGenericType(type)));

        public ValueOutput<T> AddValueOutput<T>(string name, ValueHandler<T> getter) => Add(outputs, name, new ValueOutput<T> { getter = getter });

        public ValueOutput AddValueOutput(string name, Type type, ValueHandler<object> getter) =>
            (ValueOutput)typeof(FlowNode).GetMethod(nameof(AddObjectOutput), BindingFlags.Instance | BindingFlags.NonPublic)
                .MakeGenericMethod(type).Invoke(this, new object[] { name, getter });

        private ValueOutput AddObjectOutput<T>(string name, ValueHandler<object> getter) => AddValueOutput(name, () => Values.To<T>(getter()));

        public Port GetInputPort(string name)
        {
            Init();
            return inputs.TryGetValue(name, out Port port) ? port : null;
        }

        public Port GetOutputPort(string name)
        {
            Init();
            return outputs.TryGetValue(name, out Port port) ? port : null;
        }

        public void Call(FlowOutput port) => port.Call(new Flow());

        public void Call(FlowOutput port, Flow f) => port.Call(f);

        internal override IEnumerable<BBParameter> Parameters() => base.Parameters().Concat(inputs.Values.OfType<ValueInput>().Select(i => i.parameter));

        internal override Node Duplicate()
        {
            var copy = (FlowNode)base.Duplicate();
            copy.inputs = null;
            copy.outputs = null;
            return copy;
        }

        internal override void CopyLinks(Node source, Dictionary<Node, Node> map)
        {
            var from = (FlowNode)source;
            foreach (ValueInput input in from.inputs.Values.OfType<ValueInput>())
            {
                ((ValueInput)inputs[input.name]).parameter = input.parameter.Copy();
                if (input.source != null && map.TryGetValue(input.source.node, out Node n))
                {
                    FlowScript.Connect((FlowNode)n, input.source.name, this, input.name);
                }
            }
            foreach (FlowOutput output in from.outputs.Values.OfType<FlowOutput>())
            {
                foreach (FlowInput target in output.targets)
                {
                    if (map.TryGetValue(target.node, out Node n))
                    {
                        FlowScript.Connect(this, output.name, (FlowNode)n, target.name);
                    }
                }
            }
        }
    }

    public class FlowScript : Graph
    {
        // Host-side wiring (what a saved graph's connections do): flow output to flow input, or value output to value input.
        public static void Connect(FlowNode source, string outPort, FlowNode target, string inPort)
        {
            Port output = source.GetOutputPort(outPort);
            Port input = target.GetInputPort(inPort);
            if (output is FlowOutput flowOut && input is FlowInput flowIn)
            {
                flowOut.targets.Add(flowIn);
            }
            else if (output is ValueOutput valueOut && input is ValueInput valueIn)
            {
                valueIn.source = valueOut;
            }
            else
            {
                throw new ArgumentException("Cannot connect " + source.GetType().Name + "." + outPort + " to " + target.GetType().Name + "." + inPort);
            }
        }

        // Host-side inline value of an unconnected value input.
        public static void SetInput(FlowNode node, string inPort, object value) => ((ValueInput)node.GetInputPort(inPort)).objectValue = value;

        // Host-side binding of a value input to the blackboard variable called `variable`.
        public static void BindInput(FlowNode node, string inPort, string variable) => ((ValueInput)node.GetInputPort(inPort)).parameter.name = variable;
    }

    // Runs its graph while enabled: starts it on enable (so re-enabling re-runs OnGraphStarted), updates it every frame, stops it on disable.
    public class FlowScriptController : MonoBehaviour
    {
        public FlowScript graph;
        public IBlackboard blackboard;

        protected virtual void OnEnable()
        {
            if (graph == null)
            {
                return;
            }
            if (!ReferenceEquals(graph.owner, this))
            {
                // The first owner runs the graph object itself; any other owner (e.g. an instantiated copy) runs a private copy.
                if (graph.owner == null)
                {
                    graph.template ??= graph.Clone();
                }
                else
                {
                    graph = (FlowScript)graph.Clone();
                }
                graph.owner = this;
            }
            blackboard ??= GetComponent<Blackboard>();
            graph.StartGraph(this, blackboard);
        }

        protected virtual void Update() => graph?.UpdateGraph();

        /// <summary>
        /// Disabling always stops the graph in this stub, while a FlowCanvas owner can be set to
        /// pause it or to do nothing on disable.
        /// </summary>
        protected virtual void OnDisable() => graph?.Stop();
    }
}
