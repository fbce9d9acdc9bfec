/*
 * Rebuilds a flat quad every frame, in edit mode as well, stretched between BeamStart and BeamEnd
 * in this object's local space. The quad is Height thick along local y, and its U coordinate grows
 * by one per TileSize of length. Start creates the mesh that Build clears and refills, and
 * OnDestroy frees it.
 */
using UnityEngine;
using System.Linq;

namespace BELTENIX.Effects
{
	[ExecuteInEditMode()]
	[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
	public class BarrierEffect : MonoBehaviour
	{
		
		[SerializeField]
		private float height = 1;
		[SerializeField]
		private float tileSize = 1;
		public float Height
		{
			get
			{
				return height;
			}
			
			set
			{
				height = value;
			}
		}
		public float TileSize
		{
			get
			{
				return tileSize;
			}
			
			set
			{
				tileSize = value;
			}
		}
		public Transform BeamStart;
		public Transform BeamEnd;


		Mesh mesh;

		void Start ()
		{
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			mesh = new Mesh();
			mesh.name = "BarrierMesh";
			mesh.hideFlags |= HideFlags.DontSave;
			Build ();
			meshFilter.mesh = mesh;



		}
		
		void Update ()
		{
			Build ();
		}

		void OnDestroy ()
		{
			// The mesh made in Start is kept out of unloading, so it goes with the barrier.
			if (mesh != null)
			{
				DestroyImmediate (mesh);
			}
		}

		public void Build()
		{
			Vector3[]newVertices = new Vector3[4];
			Vector2[]newUV = new Vector2[4];
			// A missing endpoint falls back to the local origin.
			Vector3 start =  BeamStart != null ? transform.InverseTransformPoint(BeamStart.position) : Vector3.zero;
			Vector3 end = BeamEnd != null ? transform.InverseTransformPoint(BeamEnd.position) : Vector3.zero;

			// Assigning to a Vector2 drops z, so the beam length is measured in the xy plane only.
			Vector2 direction = end - start;
			float magnitude = direction.magnitude;
			if (magnitude != 0)
			{
				direction /= magnitude;
			}
			// The thickness always lies along local y and flips with the beam's x direction, so
			// beams pointing left or right keep the same triangle winding; a beam with no x extent
			// gets zero area.
			Vector3 unitDirection = direction.x > 0 ? Vector3.up : -Vector3.up;
			Vector3 scaledMagnitude = magnitude != 0 ? unitDirection * (0.5f * height) : Vector3.zero;

			mesh.Clear();
			if (magnitude != 0)
			{
				newVertices[0] = start + scaledMagnitude;
				newVertices[1] = start - scaledMagnitude;
				newVertices[2] = end - scaledMagnitude;
				newVertices[3] = end + scaledMagnitude;
				
				newUV[0] = new Vector2(0, 0);
				newUV[1] = new Vector2(0, 1);
				// For a length of 3 and TileSize 1, U runs from 0 to 3, so a repeating texture
				// tiles three times.
				newUV[2] = new Vector2(magnitude / tileSize, 1);
				newUV[3] = new Vector2(magnitude / tileSize, 0);
			}
			
			mesh.vertices = newVertices;
			mesh.uv = newUV;
			// One white color for each of the four vertices.
			mesh.colors = Enumerable.Repeat(Color.white, 4).ToArray();
			mesh.subMeshCount = 1;
			
			//Facing Down
			int[]terrainSubmesh0 = new int[]{2, 1, 0, 3, 2, 0};

			// A zero-length beam keeps four zero vertices but gets no triangles, so nothing is
			// drawn.
			if (magnitude != 0)
			{
				mesh.SetTriangles(terrainSubmesh0, 0);
			}
		}
	}
}
