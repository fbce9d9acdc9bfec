/*
 * Moves each vertex lying within WipeRadius of WipeCenter to WipeOffset plus its offset from the
 * center times WipeScale, judged on the mesh's original vertices, and leaves the other vertices as
 * they are. It edits the MeshFilter's own mesh instance, reads untouched positions from the shared
 * mesh, and rebuilds only in frames where WipeScale or WipeOffset changed.
 */
using UnityEngine;

namespace BELTENIX {

	[RequireComponent(typeof(MeshFilter))]
	public class WipeMesh : MonoBehaviour {

		public Vector3 WipeCenter;
		public float WipeRadius;

		public float WipeScale = 1.0f;
		public Vector3 WipeOffset;

		private Mesh mesh;
		private Vector3[] originalVertices;

		/// <summary>
		/// These match the field defaults, so with untouched settings nothing is rebuilt until the
		/// scale or offset changes.
		/// </summary>
		private float oldWipeScale = 1.0f;
		private Vector3 oldWipeOffset;

		void Start() {
			var meshFilter = GetComponent<MeshFilter>();
			mesh = meshFilter.mesh;
			mesh.MarkDynamic ();
			originalVertices = meshFilter.sharedMesh.vertices;
		}

		void Update() {
			if(WipeScale != oldWipeScale || WipeOffset != oldWipeOffset) {
				float wr2 = WipeRadius * WipeRadius;
				var vertices = mesh.vertices;
				for(int i = 0; i<vertices.Length; ++i) {
					var originalVertex = originalVertices[i];
					var offsetVertex = originalVertex - WipeCenter;
					if(offsetVertex.sqrMagnitude <= wr2) {
						// Example: center at origin, radius 1, vertex (0.5,0,0), scale 0.5 and
						// offset (2,0,0) give (2.25,0,0).
						vertices[i] = WipeOffset + offsetVertex * WipeScale;
					}
				}
				mesh.vertices = vertices;

				oldWipeScale = WipeScale;
				oldWipeOffset = WipeOffset;
			}
		}

	}

}
