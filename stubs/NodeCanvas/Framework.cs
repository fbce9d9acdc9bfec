// Stand-in for the NodeCanvas framework core: Status, the task attributes, Blackboard and its BB variables, Task, ActionTask and ConditionTask.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using NodeCanvas.Variables;
using UnityEngine;
using Object = UnityEngine.Object;

namespace NodeCanvas
{
    public enum Status
    {
        Failure = 0,
        Success = 1,
        Running = 2,
        Resting = 3,
        Error = 4,
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class NameAttribute : Attribute
    {
        public readonly string name;
        public NameAttribute(string name) { this.name = name; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class CategoryAttribute : Attribute
    {
        public readonly string category;
        public CategoryAttribute(string category) { this.category = category; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class DescriptionAttribute : Attribute
    {
        public readonly string description;
        public DescriptionAttribute(string description) { this.description = description; }
    }

    /// <summary>Editor hint: the variable should be bound to a blackboard entry.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class BlackboardOnlyAttribute : Attribute { }

    /// <summary>Editor hint: the field must be set.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredFieldAttribute : Attribute { }

    /// <summary>Editor hint: a slider between min and max.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SliderFieldAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;
        public SliderFieldAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    /// <summary>Named variables shared by the tasks of a graph. A component, found on the owner's object.</summary>
    public class Blackboard : MonoBehaviour, ISerializationCallbackReceiver
    {
        [NonSerialized] private Dictionary<string, VariableData> data = new Dictionary<string, VariableData>();

        public Dictionary<string, VariableData> variables => data;

        /// <summary>The variable of that name whose type fits ofType (any type when null); null when there is none, unless create is set.</summary>
        public VariableData GetData(string name, Type ofType, bool create)
        {
            if (name != null && data.TryGetValue(name, out var v) && (ofType == null || ofType.IsAssignableFrom(v.varType)))
                return v;
            return create && name != null ? SetDataValue(name, null, ofType ?? typeof(object)) : null;
        }

        public T GetDataValue<T>(string name)
        {
            if (name == null || !data.TryGetValue(name, out var v)) return default(T);
            return VariableData.Convert<T>(v.objectValue);
        }

        /// <summary>Sets the variable, creating it when missing.</summary>
        public VariableData SetDataValue(string name, object value) => SetDataValue(name, value, value?.GetType() ?? typeof(object));

        internal VariableData SetDataValue(string name, object value, Type type)
        {
            if (!data.TryGetValue(name, out var v))
                data[name] = v = new VariableData { name = name, varType = type };
            v.objectValue = value;
            return v;
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize() { GraphCloner.pendingSource = this; }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            var source = GraphCloner.pendingSource as Blackboard;
            GraphCloner.pendingSource = null;
            if (source == null) return;
            var remap = GraphCloner.Remapper(source, this);
            foreach (var v in source.data.Values)
                data[v.name] = new VariableData { name = v.name, varType = v.varType, objectValue = v.objectValue is Object o ? remap(o) : v.objectValue };
        }
    }

    /// <summary>Marks the plain objects a graph is made of (nodes, connections, tasks, variables): they are copied with the graph.</summary>
    internal interface IGraphElement { }
}

namespace NodeCanvas.Variables
{
    /// <summary>One blackboard entry.</summary>
    public class VariableData
    {
        public string name;
        public Type varType = typeof(object);
        private object value;

        public object objectValue
        {
            get => value;
            set
            {
                this.value = value;
                if (value != null && !varType.IsInstanceOfType(value)) varType = value.GetType();
            }
        }

        internal static T Convert<T>(object value)
        {
            switch (value)
            {
                case T t: return t;
                case Component c when typeof(T) == typeof(GameObject): return (T)(object)c.gameObject;
                case Vector3 v when typeof(T) == typeof(Vector2): return (T)(object)(Vector2)v;
                case Vector2 v when typeof(T) == typeof(Vector3): return (T)(object)(Vector3)v;
                default: return default(T);
            }
        }
    }

    /// <summary>
    /// A task or node parameter: a local value, or, when dataName is set, the blackboard variable of that name
    /// (on the blackboard of the graph that runs it; the local value is used while it runs on none).
    /// </summary>
    [Serializable]
    public abstract class BBVariable : IGraphElement
    {
        public string dataName;
        public bool blackboardOnly;
        [NonSerialized] internal Blackboard bb;

        public bool useBlackboard => !string.IsNullOrEmpty(dataName);

        public abstract object objectValue { get; set; }

        public bool isNull
        {
            get
            {
                object v = objectValue;
                return v == null || (v is Object o && o == null);
            }
        }

        public override string ToString()
        {
            if (useBlackboard) return "$" + dataName;
            if (isNull) return "null";
            object v = objectValue;
            return v is Object o ? o.name : v.ToString();
        }

        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Points every BB variable field of the object at the blackboard.</summary>
        internal static void BindAll(object owner, Blackboard blackboard)
        {
            Type type = owner.GetType();
            if (!fieldCache.TryGetValue(type, out var fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (typeof(BBVariable).IsAssignableFrom(f.FieldType)) list.Add(f);
                fieldCache[type] = fields = list.ToArray();
            }
            foreach (var f in fields)
                if (f.GetValue(owner) is BBVariable v) v.bb = blackboard;
        }
    }

    [Serializable]
    public class BBVariable<T> : BBVariable
    {
        [SerializeField] private T localValue;

        public T value
        {
            get => useBlackboard && bb != null ? bb.GetDataValue<T>(dataName) : localValue;
            set
            {
                if (useBlackboard && bb != null) bb.SetDataValue(dataName, value, typeof(T));
                else localValue = value;
            }
        }

        public override object objectValue
        {
            get => value;
            set => this.value = VariableData.Convert<T>(value);
        }
    }

    [Serializable]
    public class BBBool : BBVariable<bool>
    {
        public static implicit operator bool(BBBool b) => b.value;
        public static implicit operator BBBool(bool v) => new BBBool { value = v };
    }

    [Serializable]
    public class BBFloat : BBVariable<float>
    {
        public static implicit operator float(BBFloat b) => b.value;
        public static implicit operator BBFloat(float v) => new BBFloat { value = v };
    }

    [Serializable]
    public class BBInt : BBVariable<int>
    {
        public static implicit operator int(BBInt b) => b.value;
    }

    [Serializable]
    public class BBString : BBVariable<string>
    {
        public static implicit operator string(BBString b) => b.value;
    }

    [Serializable]
    public class BBVector : BBVariable<Vector3>
    {
        public static implicit operator Vector3(BBVector b) => b.value;
        public static implicit operator BBVector(Vector3 v) => new BBVector { value = v };
    }

    [Serializable]
    public class BBVector2 : BBVariable<Vector2>
    {
        public static implicit operator Vector2(BBVector2 b) => b.value;
        public static implicit operator BBVector2(Vector2 v) => new BBVector2 { value = v };
    }

    [Serializable]
    public class BBGameObject : BBVariable<GameObject>
    {
        public static implicit operator GameObject(BBGameObject b) => b.value;
    }
}

namespace NodeCanvas.Framework
{
    /// <summary>
    /// Base of actions and conditions. A plain object held by a graph node or state; the graph binds it to its agent
    /// (the graph's agent, usually the GraphOwner, or overrideAgent when set) and blackboard before it runs.
    /// </summary>
    public abstract class Task : IGraphElement
    {
        [AttributeUsage(AttributeTargets.Class, Inherited = true)]
        public class AgentTypeAttribute : Attribute
        {
            public readonly Type type;
            public AgentTypeAttribute(Type type) { this.type = type; }
        }

        /// <summary>Stand-in API: when set, the task runs on this object (a scene object, or a prefab to clone) instead of the graph's agent.</summary>
        public Component overrideAgent;

        [NonSerialized] private Component currentAgent;
        [NonSerialized] private Component owner;
        [NonSerialized] private Blackboard currentBlackboard;
        [NonSerialized] private bool awake;
        [NonSerialized] private bool bound;
        [NonSerialized] private bool initFailed;

        /// <summary>As Unity's serializer would leave them, the task's null BB variables (and other serializable fields) start non-null.</summary>
        protected Task()
        {
            Serializer.InitializeDefaults(this);
        }

        /// <summary>The component of agentType on the agent object; null until the task is bound.</summary>
        public Component agent => currentAgent;

        /// <summary>The agent of the graph running this task.</summary>
        public Component ownerAgent => owner;

        public Blackboard blackboard => currentBlackboard;

        private static readonly Dictionary<Type, Type> agentTypes = new Dictionary<Type, Type>();

        public Type agentType
        {
            get
            {
                if (!agentTypes.TryGetValue(GetType(), out var type))
                    agentTypes[GetType()] = type = GetType().GetCustomAttribute<AgentTypeAttribute>(true)?.type ?? typeof(Transform);
                return type;
            }
        }

        public string agentInfo => overrideAgent != null ? overrideAgent.name : "Self";

        public string name => GetType().GetCustomAttribute<NameAttribute>(true)?.name ?? GetType().Name;

        protected virtual string info => name;

        public override string ToString() => info;

        /// <summary>Called when the task is bound to a new agent; a returned text is an init error and the task fails.</summary>
        protected virtual string OnInit() => null;

        /// <summary>Called once, before the task is first bound.</summary>
        protected virtual void OnAwake() { }

        protected Transform transform => owner != null ? owner.transform : null;

        protected Coroutine StartCoroutine(IEnumerator routine)
        {
            MonoBehaviour host = owner as MonoBehaviour;
            if (host == null) host = currentAgent as MonoBehaviour;
            return host.StartCoroutine(routine);
        }

        protected static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Object.Instantiate(original, position, rotation);

        protected static void Destroy(Object obj) => Object.Destroy(obj);

        protected static void DestroyObject(Object obj) => Object.Destroy(obj);

        protected static void DestroyObject(Object obj, float t) => Object.Destroy(obj, t);

        /// <summary>Resolves the agent (calling OnInit when it changed) and binds the BB variables. False when the task cannot run.</summary>
        internal bool Bind(Component ownerAgent, Blackboard bb)
        {
            if (!awake)
            {
                awake = true;
                BBVariable.BindAll(this, bb);
                currentBlackboard = bb;
                OnAwake();
            }
            if (!ReferenceEquals(bb, currentBlackboard))
            {
                BBVariable.BindAll(this, bb);
                currentBlackboard = bb;
            }
            owner = ownerAgent;
            Component source = overrideAgent != null ? overrideAgent : ownerAgent;
            Component resolved = source == null ? null : agentType == typeof(Transform) ? source.transform : source.GetComponent(agentType);
            if (resolved == null)
            {
                Debug.LogError("Task '" + name + "': no agent of type " + agentType.Name + " on " + (source != null ? source.name : "null"));
                return false;
            }
            if (bound && ReferenceEquals(resolved, currentAgent)) return !initFailed;
            bound = true;
            currentAgent = resolved;
            string error = OnInit();
            initFailed = error != null;
            if (initFailed) Debug.LogError("Task '" + name + "' init error: " + error);
            return !initFailed;
        }
    }

    /// <summary>
    /// An action: OnExecute when it starts, OnUpdate on every tick while it runs (the first one right after OnExecute),
    /// and OnStop when it ends through EndAction or is interrupted. Its result is kept until the node running it resets it.
    /// </summary>
    public abstract class ActionTask : Task
    {
        [NonSerialized] private Status state = Status.Resting;
        [NonSerialized] private float elapsed;

        public Status status => state;

        public bool isRunning => state == Status.Running;

        /// <summary>Seconds of graph time since OnExecute.</summary>
        public float elapsedTime => elapsed;

        protected virtual void OnExecute() { }

        protected virtual void OnUpdate() { }

        protected virtual void OnStop() { }

        public void EndAction() => EndAction(true);

        /// <summary>Ends the action with Success or Failure, then calls OnStop. Does nothing when it is not running.</summary>
        public void EndAction(bool success)
        {
            if (state != Status.Running) return;
            state = success ? Status.Success : Status.Failure;
            OnStop();
        }

        internal Status ExecuteAction(Component ownerAgent, Blackboard bb)
        {
            if (state == Status.Running)
            {
                elapsed += Time.deltaTime;
                OnUpdate();
                return state;
            }
            if (state != Status.Resting) return state;
            if (!Bind(ownerAgent, bb)) return state = Status.Failure;
            state = Status.Running;
            elapsed = 0f;
            OnExecute();
            if (state == Status.Running) OnUpdate();
            return state;
        }

        /// <summary>Makes the action ready to run again; a running action is interrupted (OnStop).</summary>
        internal void ResetAction()
        {
            bool wasRunning = state == Status.Running;
            state = Status.Resting;
            if (wasRunning) OnStop();
        }
    }

    /// <summary>A condition, checked on every tick it is reached.</summary>
    public abstract class ConditionTask : Task
    {
        [NonSerialized] private bool yielded;
        [NonSerialized] private bool yieldValue;
        [NonSerialized] private int yieldFrame;

        protected abstract bool OnCheck();

        /// <summary>The next check (in this frame or the next) returns value, once, without calling OnCheck.</summary>
        protected void YieldReturn(bool value)
        {
            yielded = true;
            yieldValue = value;
            yieldFrame = Time.frameCount;
        }

        internal bool CheckCondition(Component ownerAgent, Blackboard bb)
        {
            if (!Bind(ownerAgent, bb)) return false;
            if (yielded)
            {
                yielded = false;
                if (Time.frameCount - yieldFrame <= 1) return yieldValue;
            }
            return OnCheck();
        }
    }
}

namespace NodeCanvas.Tasks.Actions { internal static class NamespaceMarker { } }

namespace ParadoxNotion { internal static class NamespaceMarker { } }

namespace ParadoxNotion.Design { internal static class NamespaceMarker { } }

namespace ParadoxNotion.Serialization { internal static class NamespaceMarker { } }
