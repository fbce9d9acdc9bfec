using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace BELTENIX.Depth {
  [ExecuteInEditMode]
  public class DepthSorter : MonoBehaviour {
    public const float MIDDLE_SIZE = 20f;
    public const float MIDDLE_NEAR = 40f;
    public const float MIDDLE_FAR = 60f;

    public static DepthSorter Instance { get; private set; }
    [System.NonSerialized]
    public HashSet<DepthInfo> DepthInfos = new HashSet<DepthInfo>();

    private void OnEnable() {
      Instance = this;
    }

    private void OnDisable() {
      if (Instance == this) {
        Instance = null;
      }
    }

    private void Start() {
      CleanDepthInfos();
    }

    private void CleanDepthInfos() {
      // Process middle layers
      var allDepthInfos = FindObjectsOfType<DepthInfo>();

      // Gather information
      var lowestMiddle = allDepthInfos.Where(di => di.Layer == DepthInfo.DepthLayer.Middle).MinByOrDefault(di => di.transform.position.z);
      var highestMiddle = allDepthInfos.Where(di => di.Layer == DepthInfo.DepthLayer.Middle).MaxByOrDefault(di => di.transform.position.z);
      // With no middle objects these defaults span the whole 0 to 100 range.
      var lowestMiddleZ = lowestMiddle != null ? lowestMiddle.transform.position.z : 100f;
      var highestMiddleZ = highestMiddle != null ? highestMiddle.transform.position.z : 0f;

      foreach (var di in allDepthInfos) {
        if (di.Layer == DepthInfo.DepthLayer.Back) {
          // These are simple, just do them
          ApplyZ(di.transform, Mathf.Lerp(MIDDLE_FAR + 0.01f, 99.99f, (di.transform.position.z - highestMiddleZ) / (100f - highestMiddleZ)), di.ChildrenFollow);
          // Back and front objects are placed once, and removing the component keeps them out of
          // later passes.
          DestroyImmediate(di);
        } else if (di.Layer == DepthInfo.DepthLayer.Middle) {
          // These are more difficult since without Y information we don't know where they go relative to others
          // So just move them out to the middle
          var pos = di.transform.position;
          if (pos.z > MIDDLE_FAR || pos.z < MIDDLE_NEAR) {
            ApplyZ(di.transform, Mathf.Lerp(MIDDLE_NEAR + 0.01f, MIDDLE_FAR - 0.01f, 0.5f), di.ChildrenFollow);
          }
          DepthInfos.Add(di);
        } else if (di.Layer == DepthInfo.DepthLayer.Front) {
          // Maps z as a fraction of the nearest middle z into the 0.01 to 39.99 band. For example,
          // z 20 with lowest middle z 40 gives t 0.5, about 20. Mathf.Lerp clamps t to 0..1.
          ApplyZ(di.transform, Mathf.Lerp(0.01f, MIDDLE_NEAR - 0.01f, (di.transform.position.z / lowestMiddleZ)), di.ChildrenFollow);
          DestroyImmediate(di);
        }
      }
    }

    public static void ApplyZ(Transform transform, float newZ, bool childrenFollow = false) {
      var pos = transform.position;
      var diff = newZ - pos.z;
      pos.z = newZ;
      transform.position = pos;
      if (!childrenFollow) {
        // Move children back by the diff
        for(int i = 0; i < transform.childCount; i++) {
          var child = transform.GetChild(i);
          pos = child.position;
          // Only direct children are shifted back, which keeps their world z unchanged.
          pos.z -= diff;
          child.position = pos;
        }
      }
    }

    private void Update() {
      // Every frame we need to make sure that all depthinfos are appopriately ordered in their z values
      if(DepthInfos.Count > 0) {
        // Go through and find the highest ( May be better ways to do this, but for now... gonna go with it! )
        var maxY = float.NegativeInfinity;
        var minY = float.PositiveInfinity;
        foreach (var depthInfo in DepthInfos) {
          if (depthInfo.Anchor.y < minY) {
            minY = depthInfo.Anchor.y;
          }
          if(depthInfo.Anchor.y > maxY) {
            maxY = depthInfo.Anchor.y;
          }
        }

        foreach (var depthInfo in DepthInfos) {
          // This is the Y offset for this element, scaled from 0 - 1
          float t;
          if (minY != maxY) {
            // A lower anchor gets a smaller t and so a z nearer 40. For example, minY 0, maxY 10
            // and y 5 give t 0.5, so z is 50.
            t = (depthInfo.Anchor.y - minY) / (maxY - minY);
          } else {
            // A single item or equal heights would divide by zero, so all of them go to the band
            // centre.
            t = 0.5f;
          }
          var newZ = Mathf.Lerp(MIDDLE_NEAR + 0.01f, MIDDLE_FAR - 0.01f, t);
          if (newZ != depthInfo.transform.position.z) {
            ApplyZ(depthInfo.transform, newZ, depthInfo.ChildrenFollow);
          }
        }
      }
    }
  }
}
