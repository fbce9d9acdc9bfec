/*
 * Rebuilds, on each Update and in edit mode too, a mesh of up to two quads running from beamStart
 * to beamEnd. The first is a body quad whose UVs tile once per tileSize along its length. The
 * second is an optional start cap drawn from beamStartSprite. The body uses vertices 0–3 and
 * submesh 0, and the cap uses vertices 4–7 and submesh 1. Awake creates the mesh before the first
 * Build, and OnDestroy frees it.
 */
using UnityEngine;
using System.Linq;

namespace BELTENIX.Effects
{
	[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
	[ExecuteInEditMode]
	public class BeamEffect : MonoBehaviour
	{
		[SerializeField] private Vector2 beamStart;
		[SerializeField] private Vector2 beamEnd = Vector2.right;
		[SerializeField] private float width = 1f;
		[SerializeField] private float tileSize = 1f;
		[SerializeField] private Sprite beamStartSprite;

		private Mesh mesh;

		public Vector2 BeamStart { get => beamStart; set => beamStart = value; }
		public Vector2 BeamEnd { get => beamEnd; set => beamEnd = value; }
		public float Width { get => width; set => width = value; }
		public float TileSize { get => tileSize; set => tileSize = value; }
		public Sprite BeamStartSprite { get => beamStartSprite; set => beamStartSprite = value; }

		private void Awake()
		{
			var meshFilter = GetComponent<MeshFilter>();
			mesh = new Mesh();
			mesh.MarkDynamic();
			mesh.name = "BeamMesh";
			mesh.hideFlags = HideFlags.DontSave;
			Build();
			meshFilter.mesh = mesh;
		}

		private void Update()
		{
			Build();
		}

		private void OnDestroy()
		{
			// The mesh made in Awake is kept out of unloading, so it goes with the beam.
			DestroyImmediate(mesh);
		}

		public void Build()
		{
			var vertices = new Vector3[8];
			var uvs = new Vector2[8];

			var beamVec = beamEnd - beamStart;
			var beamLength = beamVec.magnitude;
			if (beamLength != 0)
			{
				beamVec /= beamLength;
			}

			// The cap's length keeps the sprite's aspect at the beam's width; for example, sprite
			// bounds of 2 by 1 with width 1 give a cap length of 2.
			var startWidth = beamStartSprite != null ? width / beamStartSprite.bounds.size.y * beamStartSprite.bounds.size.x : 0;

			// A beam shorter than the cap clips it: with startWidth 2 and a beam length of 1.5,
			// the cap spans 1.5 and the body's remaining length is 0.
			var actualStartWidth = Mathf.Min(startWidth, beamLength);

			// This is the half-width offset to either side of the beam; a zero-length beam gets no
			// offset, and its mesh then gets no triangles.
			var perpVec = beamLength != 0 ? beamVec.Perpendicular() * (0.5f * width) : Vector2.zero;
			var startVec = beamVec * actualStartWidth;

			beamLength -= actualStartWidth;

			mesh.Clear();

			if (beamLength != 0)
			{
				vertices[0] = beamStart + perpVec + startVec;
				vertices[1] = beamStart - perpVec + startVec;
				vertices[2] = beamEnd - perpVec;
				vertices[3] = beamEnd + perpVec;

				uvs[0] = new Vector2(0, 0);
				uvs[1] = new Vector2(0, 1f);
				// U runs past 1 to repeat the texture; for example, a length of 3 over a tileSize
				// of 0.5 gives 6 tiles.
				uvs[2] = new Vector2(beamLength / tileSize, 1f);
				uvs[3] = new Vector2(beamLength / tileSize, 0);
			}

			if (actualStartWidth != 0)
			{
				vertices[4] = beamStart + perpVec;
				vertices[5] = beamStart - perpVec;
				vertices[6] = beamStart - perpVec + startVec;
				vertices[7] = beamStart + perpVec + startVec;

				var rect = beamStartSprite.textureRect;
				// Crops the sprite's texture rect from its right edge in the same ratio as the cap
				// was clipped, which is 0.75 in the example above.
				rect.width *= actualStartWidth / startWidth;
				var tex = beamStartSprite.texture;
				uvs[4] = new Vector2(rect.xMin / tex.width, rect.yMin / tex.height);
				uvs[5] = new Vector2(rect.xMin / tex.width, rect.yMax / tex.height);
				uvs[6] = new Vector2(rect.xMax / tex.width, rect.yMax / tex.height);
				uvs[7] = new Vector2(rect.xMax / tex.width, rect.yMin / tex.height);
			}

			mesh.vertices = vertices;
			mesh.uv = uvs;
			mesh.colors = Enumerable.Repeat(Color.white, 8).ToArray();
			mesh.subMeshCount = 2;
			// These are two triangles covering one quad; adding 4 to each index reuses them for
			// the cap vertices.
			int[] triangleTemplate = { 2, 1, 0, 3, 2, 0 };
			if (beamLength != 0)
			{
				mesh.SetTriangles(triangleTemplate, 0);
			}
			if (actualStartWidth != 0)
			{
				mesh.SetTriangles(triangleTemplate.Select(i => i + 4).ToArray(), 1);
			}
		}
	}
}
