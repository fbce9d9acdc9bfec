// Stand-in for the GAF plug-in's clip components (GAFInternal.Core): a clip shows the frames of an asset's timeline, moved on by time (movie clips) or by an Animator's frame events (animators).
using System;
using System.Collections.Generic;
using GAFInternal.Assets;
using GAFInternal.Data;
using GAFInternal.Objects;
using UnityEngine;

namespace GAFInternal.Core
{
    [Serializable]
    public class GAFClipSettings
    {
        public bool cacheStates = true;
        public float pixelsPerUnit = 100f;
        public float scale = 1f;
        public Vector2 pivotOffset;
    }

    /// <summary>
    /// What both clip kinds share: the asset and timeline shown, the settings, and the frames (1-based), whose object states are
    /// passed through setState once when the clip loads. The frame shown is handed to the objects manager.
    /// </summary>
    public abstract class GAFBaseClipInternal<TManager> : MonoBehaviour where TManager : GAFObjectsManagerInternal
    {
        public GAFAnimationAssetInternal asset;
        public int timelineID;
        public GAFClipSettings settings = new GAFClipSettings();

        [NonSerialized] private GAFTimelineData timeline;
        [NonSerialized] private GAFObjectStateData[][] frames = new GAFObjectStateData[0][];
        [NonSerialized] private TManager manager;
        [NonSerialized] private int frame;

        /// <summary>The frame shown now, from 1 (0 while the clip has no frames).</summary>
        public int currentFrameNumber => frame;

        public int framesCount => frames.Length;

        /// <summary>Frames a second of the timeline (0 without one).</summary>
        public float fps => timeline != null ? timeline.fps : 0f;

        private void Awake()
        {
            reload();
        }

        /// <summary>Reads the timeline from the asset, computes the state of every object on every frame and shows frame 1.</summary>
        public virtual void reload()
        {
            manager = GetComponent<TManager>();
            timeline = asset != null ? asset.getTimeline(timelineID) : null;
            if (manager != null) manager.load(timeline);
            var objects = manager != null ? manager.objects : new Dictionary<uint, IGAFObject>();

            int count = timeline != null ? timeline.frames.Count : 0;
            frames = new GAFObjectStateData[count][];
            for (int i = 0; i < count; i++)
            {
                var source = timeline.frames[i]?.states ?? new GAFObjectStateData[0];
                var states = (GAFObjectStateData[])source.Clone();
                for (int s = 0; s < states.Length; s++)
                    if (objects.ContainsKey(states[s].id)) setState(ref states[s], objects);
                frames[i] = states;
            }
            frame = 0;
            if (count > 0) showFrame(1);
        }

        /// <summary>Called once for each object state of each frame when the clip loads.</summary>
        protected virtual void setState(ref GAFObjectStateData state, Dictionary<uint, IGAFObject> objects)
        {
        }

        internal void showFrame(int frameNumber)
        {
            if (frames.Length == 0) return;
            frame = Mathf.Clamp(frameNumber, 1, frames.Length);
            if (manager != null) manager.show(frames[frame - 1]);
        }
    }

    /// <summary>A clip whose frames are set by the frame events of the Animator clips that play it (updateToFrameAnimator(frame)). Disabled, it ignores them.</summary>
    public abstract class GAFAnimatorInternal<TManager> : GAFBaseClipInternal<TManager> where TManager : GAFObjectsManagerInternal
    {
        public void updateToFrameAnimator(int frameNumber)
        {
            if (!enabled || frameNumber == currentFrameNumber) return;
            showFrame(frameNumber);
        }

        /// <summary>Shows the frame even if it is the one shown already.</summary>
        public void updateToFrameAnimatorWithRefresh(int frameNumber)
        {
            if (!enabled) return;
            showFrame(frameNumber);
        }
    }

    /// <summary>A clip that plays its timeline by itself while enabled, at the timeline's frames a second, from the last frame back to the first if it loops.</summary>
    public abstract class GAFMovieClipInternal<TManager> : GAFBaseClipInternal<TManager> where TManager : GAFObjectsManagerInternal
    {
        public bool loop = true;

        [NonSerialized] private float elapsed;

        private void Update()
        {
            if (framesCount == 0 || fps <= 0f) return;
            if (!loop && currentFrameNumber >= framesCount) return;
            elapsed += Time.deltaTime;
            float frameTime = 1f / fps;
            while (elapsed >= frameTime)
            {
                elapsed -= frameTime;
                if (currentFrameNumber < framesCount) showFrame(currentFrameNumber + 1);
                else if (loop) showFrame(1);
                else { elapsed = 0f; break; }
            }
        }
    }
}
