/*
 * Draws a background quad that follows the main camera and scrolls its texture against camera
 * movement. Awake gives the object a mesh filter holding one static unit quad built by CreateQuad,
 * plus a renderer with BackGroundMaterial. Each frame Update moves the quad to the camera's x and
 * y at the depth recorded in Start and scales it to the view diagonal. It then rewrites the UVs
 * from the camera position times MoveFactor, with a window sized by orthographic size times
 * OrthoSizeScale.
 */
using UnityEngine;

public class BackgroundQuad : MonoBehaviour {
    public Material BackGroundMaterial;
    public float OrthoSizeScale;
    public float MoveFactor;
    public static Mesh SpriteQuad;

	float zpos;
    /// <summary>
    /// Builds the shared mesh once: a unit square centred on the origin with UVs from 0 to 1; later
    /// calls return at once.
    /// </summary>
    static void CreateQuad() {
        if (SpriteQuad != null)
            return;
        Vector3[] verts = new Vector3[4];
        int[] tri = new int[6];
        Vector2[] uv = new Vector2[4];

        verts[0] = new Vector3(-0.5f, -0.5f);
        verts[1] = new Vector3(0.5f, -0.5f);
        verts[2] = new Vector3(-0.5f, 0.5f);
        verts[3] = new Vector3(0.5f, 0.5f);

        uv[0] = new Vector2(0, 0);
        uv[1] = new Vector2(1, 0);
        uv[2] = new Vector2(0, 1);
        uv[3] = new Vector2(1, 1);

        // Triangles 0-3-1 and 0-2-3 wind clockwise as seen from negative z, so a camera looking
        // along positive z sees their front faces.
        tri[0] = 0;
        tri[1] = 3;
        tri[2] = 1;
        tri[3] = 0;
        tri[4] = 2;
        tri[5] = 3;

        Mesh m = new Mesh();
        m.vertices = verts;
        m.triangles = tri;
        m.uv = uv;
        m.RecalculateBounds();
        m.RecalculateNormals();
        SpriteQuad = m;
    }

    void Awake() {
        CreateQuad();
        MeshFilter f = gameObject.AddComponent<MeshFilter>();
        f.mesh = SpriteQuad;
        MeshRenderer r = gameObject.AddComponent<MeshRenderer>();
        r.material = BackGroundMaterial;
    }


    void Start () {
        // The starting depth is kept so that following the camera never changes the quad's z.
        zpos = transform.position.z;
	}
	
	// Update is called once per frame
	void Update () {
        Vector3 campos = Camera.main.transform.position;
        campos.z = zpos;
        transform.position = campos;
        float viewHeight = ASHelper.OrthoSize2ViewHeight(Camera.main.orthographicSize);
        float viewWidth = ASHelper.OrthoSize2ViewWidth(Camera.main.orthographicSize);
        // Scaling by the view diagonal keeps the quad covering the screen even when rotated; e.g.
        // view sizes 4 and 3 give 5.
        float diagonal = Mathf.Sqrt(viewWidth*viewWidth + viewHeight*viewHeight);
        transform.localScale = new Vector3(diagonal,diagonal,1f);
        Mesh mshp = GetComponent<MeshFilter>().mesh;
        // The camera position is rotated into the quad's local frame so the texture scrolls along
        // the quad's own axes; e.g. MoveFactor 0.01 with the camera at x 100 shifts the UV centre
        // by 1.
        Vector2 cpm = Quaternion.Inverse(transform.rotation) * campos;
        cpm *= MoveFactor;
        // The UV window widens as the camera zooms out; e.g. orthographic size 100 and
        // OrthoSizeScale 0.02 give a window 2 wide.
        float s = Camera.main.orthographicSize * OrthoSizeScale;
        Vector2[] uv = new Vector2[4];
        uv[0] = cpm + new Vector2(-0.5f, -0.5f) * s;
        uv[1] = cpm + new Vector2(0.5f, -0.5f) * s;
        uv[2] = cpm + new Vector2(-0.5f, 0.5f) * s;
        uv[3] = cpm + new Vector2(0.5f, 0.5f) * s;
        mshp.uv = uv;     

	}
}
