// Stand-in for Unity's UnityEngine.Renderer, MeshRenderer, MeshFilter, Mesh, Material and TextMesh (not the real engine): state only, nothing is drawn.
namespace UnityEngine
{
	public class Material : Object
	{
		public Color color { get; set; } = Color.white;
	}

	public class Renderer : Component
	{
		Material mat;
		[System.NonSerialized] Renderer matOwner;

		public bool enabled { get; set; } = true;

		// Like the engine, the first read gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (matOwner != this)
				{
					mat = new Material { name = mat?.name, color = mat?.color ?? Color.white };
					matOwner = this;
				}
				return mat;
			}
			set
			{
				mat = value;
				matOwner = this;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Vector2[] uv { get; set; } = new Vector2[0];

		public void RecalculateBounds()
		{
		}

		public void RecalculateNormals()
		{
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public float characterSize { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
	}
}
