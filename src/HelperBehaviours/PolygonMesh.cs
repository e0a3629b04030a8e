using System.Linq;
using UnityEngine;

namespace Assets.Scripts.HelperBehaviours {
  /// <summary>
  /// Requires a defined set of points to draw a polygon in the xy plane.
  /// </summary>
  [ExecuteInEditMode]
  [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
  public class PolygonMesh : MonoBehaviour {

    /// <summary>
    /// Local-space normal, stored as it is in the mesh, whose normals are local too.
    /// </summary>
    [SerializeField] private Vector3 normal = Vector3.back;

    [SerializeField] private Vector3[] points = new Vector3[3];
    
    private Mesh mesh;
    private Vector3[] vertices;
    private int[] triangles;
    private Color[] colors;
    private Vector3[] normals;

    void OnEnable() {
      UpdateMesh();
    }

    void OnDisable() {
      // In the editor the filter is cleared and the generated mesh destroyed at once.
      if (Application.isEditor) {
        GetComponent<MeshFilter>().mesh = null;
        DestroyImmediate(mesh);
      }
    }

    void Reset() {
      UpdateMesh();
    }
    
    public void UpdateMesh() {
      // A hidden mesh is not unloaded with the scene, so the previous one is destroyed here.
      if (mesh != null) {
        DestroyImmediate(mesh);
      }
      mesh = new Mesh();
      mesh.name = "Generated Triangle Mesh";
      // A new mesh is made on every call. HideAndDontSave keeps it out of the saved scene.
      mesh.hideFlags = HideFlags.HideAndDontSave;

      // Triangle fan: vertex 0 is the centroid and the points follow, with one triangle per point.
      // Example: 3 points give 4 vertices and 9 indices.
      vertices = new Vector3[points.Length + 1];
      colors = new Color[vertices.Length];
      normals = new Vector3[vertices.Length];
      triangles = new int[points.Length * 3];

      for (int i = 0; i < vertices.Length; ++i) {
        colors[i] = Color.white;
        normals[i] = normal;
      }

      Vector3 sumPoints = new Vector3();
      // An empty points array divides by zero here, and the triangles write below then throws.
      sumPoints = points.Aggregate(sumPoints, (current, point) => current + point) / points.Length;
      vertices[0] = sumPoints;

      int nVertexIndex = 1;
      // The first slot of each triangle keeps its zero-initialised value, the centroid. Example
      // for 3 points: (0,1,2), (0,2,3), (0,3,1).
      int nTriangleIndex = 1;
      while (nVertexIndex < vertices.Length) {
        vertices[nVertexIndex] = points[nVertexIndex - 1];
        triangles[nTriangleIndex] = nVertexIndex;
        if (nVertexIndex < vertices.Length - 1) {
          triangles[nTriangleIndex + 1] = nVertexIndex + 1;
        }

        nVertexIndex += 1;
        nTriangleIndex += 3;
      }
      // The last triangle closes back to the first point.
      triangles[triangles.Length - 1] = 1;

      mesh.vertices = vertices;
      mesh.triangles = triangles;
      mesh.uv = new Vector2[vertices.Length];
      mesh.colors = colors;
      mesh.normals = normals;

      MeshFilter meshFilter = GetComponent<MeshFilter>();
      if (meshFilter != null) {
        meshFilter.mesh = mesh;
      }

      MeshCollider meshCollider = GetComponent<MeshCollider>();
      if (meshCollider != null) {
        meshCollider.sharedMesh = mesh;
      }
    }
  }
}
