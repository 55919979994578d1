// Stand-in for Unity's Hybrid Renderer (Unity.Rendering RenderMesh/RenderBounds): plain working replacement for this
// project's scripts. Nothing is drawn; the data is plain state. Conversion makes RenderMesh + RenderBounds from a
// GameObject's RenderMeshAuthoring, or from its MeshFilter + MeshRenderer.
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

namespace Unity.Rendering
{
	public struct RenderMesh : ISharedComponentData
	{
		public Mesh mesh;
		public Material material;
		public int subMesh;
		public int layer;
		public ShadowCastingMode castShadows;
		public bool receiveShadows;
	}

	public struct RenderBounds : IComponentData { public AABB Value; }

	// Mesh and material a GameObject carries for conversion into RenderMesh + RenderBounds (as MeshFilter + MeshRenderer do).
	public class RenderMeshAuthoring : MonoBehaviour
	{
		public Mesh mesh;
		public Material material;
	}
}
