// Stand-in for NodeCanvas graphs: Graph, Node, Connection and GraphOwner, and the copying of a graph when its object is instantiated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using UnityEngine;
using Object = UnityEngine.Object;

namespace NodeCanvas
{
    /// <summary>A graph node. Its status is kept until the node is reset (by its parent, or when the graph finishes or stops).</summary>
    public abstract class Node : IGraphElement
    {
        public List<Connection> outConnections = new List<Connection>();
        [NonSerialized] private Status currentStatus = Status.Resting;
        [NonSerialized] private Graph parentGraph;
        [NonSerialized] private bool awake;
        [NonSerialized] private bool executing;
        [NonSerialized] private bool resetting;

        /// <summary>As Unity's serializer would leave them, the node's null BB variables start non-null.</summary>
        protected Node()
        {
            Serializer.InitializeDefaults(this);
        }

        public Status status
        {
            get => currentStatus;
            protected set => currentStatus = value;
        }

        public Graph graph => parentGraph;

        public virtual string name => GetType().GetCustomAttribute<NameAttribute>(true)?.name ?? GetType().Name;

        public override string ToString() => name;

        /// <summary>Stand-in API for composing graphs in code: connects child after the existing children. Returns this node.</summary>
        public Node AddChild(Node child)
        {
            outConnections.Add(new Connection(this, child));
            return this;
        }

        internal Status Execute(Component agent, Blackboard blackboard)
        {
            // A graph stopped or paused during this tick runs nothing more; Running makes the parents wait.
            if (parentGraph != null && (!parentGraph.isRunning || parentGraph.isPaused)) return Status.Running;
            executing = true;
            try
            {
                currentStatus = OnExecute(agent, blackboard);
            }
            finally
            {
                executing = false;
            }
            return currentStatus;
        }

        protected virtual Status OnExecute(Component agent, Blackboard blackboard) => OnExecute();

        protected virtual Status OnExecute() => Status.Resting;

        protected virtual void OnReset() { }

        /// <summary>Called once, when the node's graph first starts.</summary>
        protected virtual void OnAwake() { }

        /// <summary>Called on every node each time its graph starts.</summary>
        public virtual void OnGraphStarted() { }

        protected Status Error(string message)
        {
            Debug.LogError(name + ": " + message);
            return Status.Error;
        }

        /// <summary>Sets a node that has run (or is running) back to Resting (OnReset), and its children with it.</summary>
        public void Reset()
        {
            if (resetting || (currentStatus == Status.Resting && !executing)) return;
            resetting = true;
            currentStatus = Status.Resting;
            OnReset();
            foreach (var c in outConnections) c.ResetConnection();
            resetting = false;
        }

        internal void Prepare(Graph owner, Blackboard blackboard)
        {
            parentGraph = owner;
            BBVariable.BindAll(this, blackboard);
            if (awake) return;
            awake = true;
            OnAwake();
        }
    }

    /// <summary>The link from a node to one of its children.</summary>
    public class Connection : IGraphElement
    {
        public Node sourceNode;
        public Node targetNode;

        public Connection() { }

        public Connection(Node source, Node target)
        {
            sourceNode = source;
            targetNode = target;
        }

        /// <summary>Runs the child with the graph's agent and blackboard.</summary>
        public Status Execute()
        {
            Graph g = sourceNode != null ? sourceNode.graph : null;
            return Execute(g != null ? g.agent : null, g != null ? g.blackboard : null);
        }

        public Status Execute(Component agent, Blackboard blackboard) => targetNode != null ? targetNode.Execute(agent, blackboard) : Status.Resting;

        /// <summary>Resets the child subtree: running actions are interrupted, nodes get OnReset.</summary>
        public void ResetConnection()
        {
            if (targetNode != null) targetNode.Reset();
        }
    }

    /// <summary>
    /// A graph composed in code (stand-in: no graph assets). It runs for an agent with a blackboard: StartGraph, then one
    /// UpdateGraph per frame (by its GraphOwner, or by itself when it has none), until StopGraph or it finishes.
    /// Instantiating its object copies the graph, references into the copied objects pointing into the copy.
    /// </summary>
    public abstract class Graph : MonoBehaviour, ISerializationCallbackReceiver
    {
        [NonSerialized] private Component currentAgent;
        [NonSerialized] private Blackboard currentBlackboard;
        [NonSerialized] private GraphOwner currentOwner;
        [NonSerialized] private bool running;
        [NonSerialized] private bool paused;
        [NonSerialized] private Status lastStatus = Status.Resting;
        [NonSerialized] private Action<Status> finishCallback;
        [NonSerialized] private bool destroySent;

        public Component agent => currentAgent;

        public Blackboard blackboard => currentBlackboard;

        /// <summary>The GraphOwner ticking this graph, null when it ticks itself.</summary>
        public GraphOwner owner
        {
            get => currentOwner;
            internal set => currentOwner = value;
        }

        public bool isRunning => running;

        public bool isPaused => paused;

        /// <summary>The graph's last status: Running while it runs, then the status it finished with.</summary>
        public Status rootStatus
        {
            get => lastStatus;
            protected set => lastStatus = value;
        }

        /// <summary>Starts the graph (resumes it when paused). onFinish gets the final status when it stops.</summary>
        public void StartGraph(Component agent, Blackboard blackboard, Action<Status> onFinish = null)
        {
            if (running)
            {
                paused = false;
                finishCallback += onFinish;
                return;
            }
            currentAgent = agent;
            currentBlackboard = blackboard;
            finishCallback = onFinish;
            running = true;
            paused = false;
            lastStatus = Status.Running;
            var elements = Elements();
            foreach (var e in elements)
                if (e is Node n) n.Prepare(this, blackboard);
            ResetNodes();
            foreach (var e in elements)
                if (e is Node n) n.OnGraphStarted();
            OnGraphStarted();
            if (running) Started();
        }

        /// <summary>Stops the graph: running actions are interrupted, nodes reset, then onFinish is called.</summary>
        public void StopGraph()
        {
            if (!running) return;
            running = false;
            paused = false;
            Stopped();
            OnGraphStopped();
            var callback = finishCallback;
            finishCallback = null;
            currentOwner = null;
            callback?.Invoke(lastStatus);
        }

        /// <summary>Keeps the graph's state without ticking it until StartGraph resumes it.</summary>
        public void PauseGraph()
        {
            if (running) paused = true;
        }

        /// <summary>One tick.</summary>
        public void UpdateGraph()
        {
            if (running && !paused) Tick();
        }

        /// <summary>Hook for graph subclasses: the graph has started, before its first node runs.</summary>
        protected virtual void OnGraphStarted() { }

        /// <summary>Hook for graph subclasses: the graph has stopped.</summary>
        protected virtual void OnGraphStopped() { }

        internal abstract IEnumerable<object> Roots();

        internal abstract void CopyElements(Graph source, Func<object, object> copy);

        internal virtual void Started() { }

        internal virtual void Tick() { }

        internal virtual void Stopped() { }

        internal virtual void ResetNodes() { }

        internal List<object> Elements() => GraphCloner.Walk(Roots());

        internal void SendDestroy()
        {
            if (destroySent) return;
            destroySent = true;
            foreach (var e in Elements())
                if (e is Task || e is Node) Engine.SendMessage(e, "OnDestroy", null, false);
        }

        private void Update()
        {
            if (currentOwner == null) UpdateGraph();
        }

        private void OnDestroy()
        {
            StopGraph();
            SendDestroy();
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize() { GraphCloner.pendingSource = this; }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            var source = GraphCloner.pendingSource as Graph;
            GraphCloner.pendingSource = null;
            if (source == null || source.GetType() != GetType()) return;
            var remap = GraphCloner.Remapper(source, this);
            var done = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            CopyElements(source, value => GraphCloner.Copy(value, done, remap));
        }
    }

    /// <summary>A component that runs a graph on its object, ticking it every frame while enabled.</summary>
    public abstract class GraphOwner : MonoBehaviour
    {
        public enum EnableAction
        {
            StartBehaviour,
            DoNothing,
        }

        public enum DisableAction
        {
            StopBehaviour,
            PauseBehaviour,
            DoNothing,
        }

        public EnableAction onEnable = EnableAction.StartBehaviour;
        public DisableAction onDisable = DisableAction.StopBehaviour;

        /// <summary>The blackboard the graph runs with; the object's own Blackboard when left unset.</summary>
        public Blackboard blackboard;

        public abstract Graph graph { get; }

        public bool isRunning
        {
            get
            {
                Graph g = graph;
                return g != null && g.isRunning && g.owner == this;
            }
        }

        public bool isPaused => isRunning && graph.isPaused;

        public void StartBehaviour() => StartBehaviour(null);

        /// <summary>Starts the graph with this component as agent (resumes it when paused); onFinish gets its final status.</summary>
        public void StartBehaviour(Action<Status> onFinish)
        {
            Graph g = graph;
            if (g == null) return;
            if (blackboard == null) blackboard = GetComponent<Blackboard>();
            if (g.isRunning && g.owner != this) g.StopGraph();
            BeforeStart(g);
            g.owner = this;
            g.StartGraph(this, blackboard, onFinish);
        }

        public void StopBehaviour()
        {
            if (isRunning) graph.StopGraph();
        }

        public void PauseBehaviour()
        {
            if (isRunning) graph.PauseGraph();
        }

        internal virtual void BeforeStart(Graph g) { }

        private void OnEnable()
        {
            if (onEnable == EnableAction.StartBehaviour) StartBehaviour();
        }

        private void OnDisable()
        {
            if (onDisable == DisableAction.StopBehaviour) StopBehaviour();
            else if (onDisable == DisableAction.PauseBehaviour) PauseBehaviour();
        }

        private void Update()
        {
            if (isRunning) graph.UpdateGraph();
        }

        private void OnDestroy()
        {
            Graph g = graph;
            if (g == null) return;
            if (g.owner == this) g.StopGraph();
            g.SendDestroy();
        }
    }

    /// <summary>Walks and copies the plain objects of a graph.</summary>
    internal static class GraphCloner
    {
        /// <summary>Set by OnBeforeSerialize of a component being instantiated; read right after by its copy's OnAfterDeserialize.</summary>
        [ThreadStatic] internal static object pendingSource;

        private static readonly Assembly stubAssembly = typeof(GraphCloner).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields copied with a graph element, as Unity's serializer picks them.</summary>
        private static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || t.Assembly == stubAssembly) list.Add(f);
                }
            return fieldCache[type] = list.ToArray();
        }

        /// <summary>Every graph element reachable from the roots.</summary>
        internal static List<object> Walk(IEnumerable<object> roots)
        {
            var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            var found = new List<object>();
            var pending = new Stack<object>(roots);
            while (pending.Count > 0)
            {
                object o = pending.Pop();
                if (o is IGraphElement)
                {
                    if (!seen.Add(o)) continue;
                    found.Add(o);
                    foreach (var f in Fields(o.GetType())) pending.Push(f.GetValue(o));
                }
                else if (o is IList list && !(o is Object))
                {
                    foreach (var item in list) pending.Push(item);
                }
            }
            return found;
        }

        /// <summary>Copies a value: graph elements and the lists holding them deeply (shared ones stay shared), Unity objects through remap, anything else as it is.</summary>
        internal static object Copy(object value, Dictionary<object, object> done, Func<Object, Object> remap)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return remap(o);
                case string _: return value;
            }
            Type t = value.GetType();
            if (t.IsValueType) return value;
            if (done.TryGetValue(value, out var existing)) return existing;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                done[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), done, remap), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                done[value] = copy;
                foreach (var item in list) copy.Add(Copy(item, done, remap));
                return copy;
            }
            if (!(value is IGraphElement)) return value;
            object clone = Activator.CreateInstance(t, true);
            done[value] = clone;
            foreach (var f in Fields(t)) f.SetValue(clone, Copy(f.GetValue(value), done, remap));
            return clone;
        }

        /// <summary>Maps objects under the instantiated root of source to the same place under the root of its copy.</summary>
        internal static Func<Object, Object> Remapper(Component source, Component copy)
        {
            Transform sourceRoot = source.transform, copyRoot = copy.transform;
            while (copyRoot.parent != null && sourceRoot.parent != null)
            {
                copyRoot = copyRoot.parent;
                sourceRoot = sourceRoot.parent;
            }
            return o => Remap(o, sourceRoot, copyRoot);
        }

        private static Object Remap(Object o, Transform sourceRoot, Transform copyRoot)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go == null) return o;
            var path = new List<int>();
            Transform t = go.transform;
            for (; t != null && t != sourceRoot; t = t.parent)
                path.Add(t.parent == null ? -1 : LiveIndex(t));
            if (t == null) return o;
            Transform target = copyRoot;
            for (int i = path.Count - 1; i >= 0; i--)
            {
                if (path[i] < 0 || path[i] >= target.childCount) return o;
                target = target.GetChild(path[i]);
            }
            if (o is GameObject) return target.gameObject;
            if (o is Transform) return target;
            int index = Array.IndexOf(go.GetComponents(o.GetType()), o);
            var candidates = target.gameObject.GetComponents(o.GetType());
            return index >= 0 && index < candidates.Length ? candidates[index] : o;
        }

        private static int LiveIndex(Transform t)
        {
            int index = 0;
            foreach (var sibling in t.parent.children)
            {
                if (sibling == t) return index;
                if (!sibling.isDestroyed) index++;
            }
            return -1;
        }
    }
}
