/*
 * Stores an object's depth layer and a floor anchor kept relative to its transform, so the anchor
 * follows the object as it moves. Each enabled instance is registered in DepthSorter's list when a
 * sorter exists, and removed on disable. ResetAnchor places the anchor at the bottom centre of the
 * renderer bounds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace BELTENIX.Depth
{
    [ExecuteInEditMode]
    public class DepthInfo : MonoBehaviour
    {
        public enum DepthLayer
        {
            None,
            Back,
            Middle,
            Front,
        }

        [FormerlySerializedAs("layer")]
        public DepthLayer Layer = DepthLayer.Middle;
        public Vector2 RelativeAnchor;
        public bool ChildrenFollow = false;

        public Vector2 Anchor
        {
            get
            {
                // With the object at (2,3), a RelativeAnchor of (0,-2) gives an anchor of (2,1);
                // setting the anchor to (2,1) stores (0,-2) back.
                return RelativeAnchor + transform.position.XY();
            }
            set
            {
                RelativeAnchor = value - transform.position.XY();
            }
        }

        void OnEnable()
        {
            if (DepthSorter.Instance != null)
                DepthSorter.Instance.DepthInfos.Add(this);
        }

        void OnDisable()
        {
            if (DepthSorter.Instance != null)
                DepthSorter.Instance.DepthInfos.Remove(this);
        }

        public void ResetAnchor()
        {
            var renderer = GetComponent<Renderer>();
            if(renderer != null)
            {
                // This is the middle of the bottom edge of the renderer's bounds.
                Anchor = new Vector2(renderer.bounds.center.x, renderer.bounds.min.y);
            }
        }
    }
}
