// Stand-in for the GAF plug-in's asset and data types (GAFInternal.Assets, GAFInternal.Data): timelines of frames of object states, as plain data.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GAFInternal.Data
{
    /// <summary>Where one object of a timeline is and how it is transformed on one frame.</summary>
    [Serializable]
    public struct GAFObjectStateData
    {
        public uint id;

        /// <summary>The linear part of the transform: x' = a*x + c*y, y' = b*x + d*y.</summary>
        public float a;
        public float b;
        public float c;
        public float d;

        /// <summary>In pixels, y downwards.</summary>
        public Vector2 localPosition;

        /// <summary>Vertices computed when the clip loads (null when the clip does not cache states).</summary>
        public Vector3[] vertices;
    }

    /// <summary>Stand-in data: one object (a textured quad) of a timeline.</summary>
    [Serializable]
    public class GAFObjectData
    {
        public uint id;
        public Vector2 offset;
        public Vector3[] initialVertices = new Vector3[0];
    }

    /// <summary>Stand-in data: the object states shown on one frame.</summary>
    [Serializable]
    public class GAFFrameData
    {
        public GAFObjectStateData[] states = new GAFObjectStateData[0];
    }

    /// <summary>Stand-in data: one timeline of an animation asset.</summary>
    [Serializable]
    public class GAFTimelineData
    {
        public int id;
        public float fps = 30f;
        public List<GAFObjectData> objects = new List<GAFObjectData>();
        public List<GAFFrameData> frames = new List<GAFFrameData>();

        /// <summary>The controller whose clips call updateToFrameAnimator(frame) through animation events.</summary>
        public RuntimeAnimatorController animatorController;
    }
}

namespace GAFInternal.Assets
{
    using GAFInternal.Data;

    /// <summary>An animation asset: its timelines, by id.</summary>
    [Serializable]
    public class GAFAnimationAssetInternal : ScriptableObject
    {
        public List<GAFTimelineData> timelines = new List<GAFTimelineData>();

        public GAFTimelineData getTimeline(int timelineID)
        {
            foreach (var timeline in timelines)
                if (timeline != null && timeline.id == timelineID) return timeline;
            return null;
        }

        /// <summary>The timeline's animator controller, or null if the asset has no such timeline.</summary>
        public RuntimeAnimatorController getAnimatorController(int timelineID) => getTimeline(timelineID)?.animatorController;
    }

    /// <summary>The textures of an animation asset (none in the stand-in: nothing is drawn).</summary>
    [Serializable]
    public class GAFTexturesResourceInternal : ScriptableObject
    {
    }
}

namespace GAFInternal.Core
{
    using GAFInternal.Assets;

    /// <summary>The factories the game registers to build texture-resource loaders from a target (or type name) and a method name.</summary>
    public static class GAFCustomResourceDelegate
    {
        public static Func<object, string, Func<string, GAFTexturesResourceInternal>> DelegateCreator;
        public static Func<string, string, Func<string, GAFTexturesResourceInternal>> StaticDelegateCreator;
    }
}
