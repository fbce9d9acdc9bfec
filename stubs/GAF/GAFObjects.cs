// Stand-in for the GAF plug-in's objects and object managers (GAFInternal.Objects, GAF.Objects): the objects of a timeline and the states shown now.
using System.Collections.Generic;
using GAFInternal.Data;
using GAFInternal.Objects;
using UnityEngine;

namespace GAFInternal.Objects
{
    public interface IGAFObject
    {
        IGAFObjectImpl impl { get; }
    }

    public interface IGAFObjectImpl
    {
        Vector3[] initialVertices { get; }
        GAFObjectData serializedProperties { get; }
    }

    /// <summary>One object of a timeline, built from its data.</summary>
    public class GAFObject : IGAFObject, IGAFObjectImpl
    {
        private readonly GAFObjectData data;

        public GAFObject(GAFObjectData data) { this.data = data; }

        public IGAFObjectImpl impl => this;
        public Vector3[] initialVertices => data.initialVertices ?? new Vector3[0];
        public GAFObjectData serializedProperties => data;
    }

    /// <summary>Holds the objects of the clip's timeline and, as the stand-in's "renderer", the states of the frame shown now.</summary>
    public abstract class GAFObjectsManagerInternal : MonoBehaviour
    {
        [System.NonSerialized] private readonly Dictionary<uint, IGAFObject> objectsById = new Dictionary<uint, IGAFObject>();
        [System.NonSerialized] private GAFObjectStateData[] shownStates = new GAFObjectStateData[0];

        public Dictionary<uint, IGAFObject> objects => objectsById;

        /// <summary>The object states of the frame shown now.</summary>
        public GAFObjectStateData[] currentStates => shownStates;

        internal void load(GAFTimelineData timeline)
        {
            objectsById.Clear();
            shownStates = new GAFObjectStateData[0];
            if (timeline == null) return;
            foreach (var data in timeline.objects)
                if (data != null) objectsById[data.id] = new GAFObject(data);
        }

        internal void show(GAFObjectStateData[] states) { shownStates = states ?? new GAFObjectStateData[0]; }
    }
}

namespace GAF.Objects
{
    public class GAFObjectsManager : GAFObjectsManagerInternal
    {
    }

    public class GAFBakedObjectsManager : GAFObjectsManagerInternal
    {
    }
}

namespace GAF.Extras
{
    /// <summary>Keeps the namespace GAF.Extras, which the game imports, in existence.</summary>
    internal static class GAFExtrasNamespace
    {
    }
}
