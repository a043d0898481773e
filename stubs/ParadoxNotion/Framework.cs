// Stand-in for NodeCanvas.Framework (ParadoxNotion): graphs of nodes that an owner starts, updates and stops, and blackboards of named variables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public interface IUpdatable
    {
        void Update();
    }

    public abstract class Node
    {
        public Graph graph { get; internal set; }

        // The component the graph runs on.
        public Component graphAgent => graph?.agent;

        public virtual void OnGraphStarted()
        {
        }

        public virtual void OnGraphStoped()
        {
        }

        public static T Instantiate<T>() where T : Node, new()
        {
            var node = new T();
            node.Init();
            return node;
        }

        internal virtual void Init()
        {
        }

        private IEnumerable<FieldInfo> ParameterFields()
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(BBParameter).IsAssignableFrom(f.FieldType))
                    {
                        yield return f;
                    }
                }
            }
        }

        // Every BBParameter of the node: its fields, plus (for flow nodes) the inline values of its inputs.
        internal virtual IEnumerable<BBParameter> Parameters() => ParameterFields().Select(f => (BBParameter)f.GetValue(this)).Where(p => p != null);

        // A copy outside any graph, with its own parameters; the graph that takes it re-registers its ports.
        internal virtual Node Duplicate()
        {
            var copy = (Node)MemberwiseClone();
            copy.graph = null;
            foreach (FieldInfo f in ParameterFields())
            {
                f.SetValue(copy, ((BBParameter)f.GetValue(this))?.Copy());
            }
            return copy;
        }

        internal virtual void CopyLinks(Node source, Dictionary<Node, Node> map)
        {
        }
    }

    public class Graph : ScriptableObject
    {
        public List<Node> allNodes = new List<Node>();
        public IBlackboard localBlackboard = new BlackboardSource();
        public IBlackboard blackboard;
        public Component agent;
        public Graph parent;
        internal object owner;
        internal Graph template;

        public bool isRunning { get; private set; }

        public T AddNode<T>(T node) where T : Node
        {
            if (node.graph != null && node.graph != this)
            {
                if (node.graph.isRunning)
                {
                    node.OnGraphStoped();
                }
                node.graph.allNodes.Remove(node);
            }
            node.graph = this;
            allNodes.Add(node);
            node.Init();
            if (isRunning)
            {
                Bind(node);
                node.OnGraphStarted();
            }
            return node;
        }

        // Looks a variable up in the graph's own blackboard, then the bound one, then the parent graph's.
        public Variable GetVariable(string name) => localBlackboard?.GetVariable(name) ?? blackboard?.GetVariable(name) ?? parent?.GetVariable(name);

        public void StartGraph(Component agent, IBlackboard blackboard)
        {
            if (isRunning)
            {
                return;
            }
            this.agent = agent;
            this.blackboard = blackboard;
            isRunning = true;
            Node[] nodes = allNodes.ToArray();
            foreach (Node node in nodes)
            {
                Bind(node);
            }
            foreach (Node node in nodes)
            {
                node.OnGraphStarted();
            }
        }

        public void Stop()
        {
            if (!isRunning)
            {
                return;
            }
            isRunning = false;
            foreach (Node node in allNodes.ToArray())
            {
                node.OnGraphStoped();
            }
        }

        public void UpdateGraph()
        {
            foreach (IUpdatable node in allNodes.OfType<IUpdatable>().ToArray())
            {
                if (isRunning)
                {
                    node.Update();
                }
            }
        }

        private void Bind(Node node)
        {
            foreach (BBParameter p in node.Parameters())
            {
                p.graph = this;
            }
        }

        // A private copy of the graph as it was before it first ran: nodes, inline values, connections and local variables.
        internal Graph Clone()
        {
            Graph source = template ?? this;
            var copy = (Graph)CreateInstance(source.GetType());
            copy.name = source.name;
            copy.localBlackboard = source.localBlackboard is BlackboardSource own ? new BlackboardSource { list = Variables.Copy(own.list) } : source.localBlackboard;
            copy.template = source;
            Dictionary<Node, Node> map = source.allNodes.ToDictionary(n => n, n => copy.AddNode(n.Duplicate()));
            foreach (KeyValuePair<Node, Node> pair in map)
            {
                pair.Value.CopyLinks(pair.Key, map);
            }
            return copy;
        }
    }

    public interface IBlackboard
    {
        Dictionary<string, Variable> variables { get; }

        Variable GetVariable(string name);

        Variable<T> GetVariable<T>(string name);

        Variable<T> AddVariable<T>(string name, T value);

        Variable SetValue(string name, object value);
    }

    // The variables of a blackboard, kept in a list (unique names).
    internal static class Variables
    {
        internal static Dictionary<string, Variable> ByName(List<Variable> list) => list.ToDictionary(v => v.name);

        internal static Variable Get(List<Variable> list, string name) => list.Find(v => v.name == name);

        internal static Variable<T> Add<T>(List<Variable> list, string name, T value)
        {
            if (!(Get(list, name) is Variable<T> variable))
            {
                list.RemoveAll(v => v.name == name);
                list.Add(variable = new Variable<T> { name = name });
            }
            variable.value = value;
            return variable;
        }

        internal static Variable Set(List<Variable> list, string name, object value)
        {
            Variable variable = Get(list, name);
            if (variable == null)
            {
                variable = (Variable)Activator.CreateInstance(typeof(Variable<>).MakeGenericType(value?.GetType() ?? typeof(object)));
                variable.name = name;
                list.Add(variable);
            }
            variable.value = value;
            return variable;
        }

        internal static List<Variable> Copy(List<Variable> list) => list.Select(v => v.Copy()).ToList();
    }

    // A graph's own blackboard.
    public class BlackboardSource : IBlackboard
    {
        internal List<Variable> list = new List<Variable>();

        public Dictionary<string, Variable> variables => Variables.ByName(list);

        public Variable GetVariable(string name) => Variables.Get(list, name);

        public Variable<T> GetVariable<T>(string name) => Variables.Get(list, name) as Variable<T>;

        public Variable<T> AddVariable<T>(string name, T value) => Variables.Add(list, name, value);

        public Variable SetValue(string name, object value) => Variables.Set(list, name, value);
    }

    public class Blackboard : MonoBehaviour, IBlackboard
    {
        private List<Variable> list = new List<Variable>();
        private int ownerId;

        public Blackboard()
        {
            ownerId = GetInstanceID();
        }

        // Instantiate hands a copy the original's list and owner id: the copy then takes its own variables.
        private void Awake()
        {
            if (ownerId != GetInstanceID())
            {
                list = Variables.Copy(list);
                ownerId = GetInstanceID();
            }
        }

        public Dictionary<string, Variable> variables => Variables.ByName(list);

        public Variable GetVariable(string name) => Variables.Get(list, name);

        public Variable<T> GetVariable<T>(string name) => Variables.Get(list, name) as Variable<T>;

        public Variable<T> AddVariable<T>(string name, T value) => Variables.Add(list, name, value);

        public Variable SetValue(string name, object value) => Variables.Set(list, name, value);
    }

    public abstract class Variable
    {
        public string name;

        public object value
        {
            get => Get();
            set => Set(value);
        }

        public abstract Type varType { get; }

        protected abstract object Get();

        protected abstract void Set(object newValue);

        internal Variable Copy() => (Variable)MemberwiseClone();
    }

    public class Variable<T> : Variable
    {
        private T current;

        public new T value
        {
            get => current;
            // Setting the value here only stores it; NodeCanvas's Variable<T> also raises
            // onValueChanged when the value changes.
            set => current = value;
        }

        public override Type varType => typeof(T);

        protected override object Get() => current;

        protected override void Set(object newValue) => current = Values.To<T>(newValue);
    }

    public abstract class BBParameter
    {
        public string name;
        internal Graph graph;

        internal BBParameter Copy() => (BBParameter)MemberwiseClone();
    }

    // Bound to the graph's blackboard variable called `name` when there is one, else a plain value.
    public class BBParameter<T> : BBParameter
    {
        private T plain;

        public BBParameter()
        {
        }

        public BBParameter(T value)
        {
            plain = value;
        }

        private Variable Bound => string.IsNullOrEmpty(name) ? null : graph?.GetVariable(name);

        public T value
        {
            get
            {
                Variable v = Bound;
                return v != null ? Values.To<T>(v.value) : plain;
            }
            set
            {
                Variable v = Bound;
                if (v != null)
                {
                    v.value = value;
                }
                else
                {
                    plain = value;
                }
            }
        }

        public static implicit operator BBParameter<T>(T value) => new BBParameter<T>(value);
    }

    // Converts values between ports and variables: GameObject and components to each other, numbers by Convert.
    internal static class Values
    {
        internal static T To<T>(object v) => v is T t ? t : To(v, typeof(T)) is T r ? r : default;

        internal static object To(object v, Type type)
        {
            if (v == null || type.IsInstanceOfType(v))
            {
                return v;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return v is GameObject g ? g.GetComponent(type) : v is Component c ? c.GetComponent(type) : null;
            }
            if (type == typeof(GameObject) && v is Component component)
            {
                return component.gameObject;
            }
            return Convert.ChangeType(v, type);
        }
    }
}
