/*
 * Triangulates a polygon with the Poly2Tri Delaunay sweep for callers of IRageTriangulator. It
 * returns each triangle as three indices into the input vertex array. FindIndex maps every
 * Poly2Tri triangle corner back to its input index.
 */
using UnityEngine;

public class FarseerTriangulator : ScriptableObject, IRageTriangulator
{
    public int[] Triangulate (Vector2[] verts)
    {
        Poly2Tri.Triangulation.Polygon.PolygonPoint[] points = new Poly2Tri.Triangulation.Polygon.PolygonPoint[verts.Length];
        int i;
        for (i = 0; i < verts.Length; ++i)
        {
            points[i] = new Poly2Tri.Triangulation.Polygon.PolygonPoint (verts[i].x, verts[i].y);
        }

        Poly2Tri.Triangulation.Polygon.Polygon f = new Poly2Tri.Triangulation.Polygon.Polygon (points);
        Poly2Tri.Triangulation.Delaunay.Sweep.DTSweepContext c = new Poly2Tri.Triangulation.Delaunay.Sweep.DTSweepContext ();
        c.PrepareTriangulation (f);
        Poly2Tri.Triangulation.Delaunay.Sweep.DTSweep.Triangulate (c);

        // Three indices per triangle, so the result length is three times the triangle count.
        int[] result = new int[f.Triangles.Count * 3];
        int it = 0;
        foreach (var t in f.Triangles)
        {
            result[it++] = FindIndex (points, t.Points._0);
            result[it++] = FindIndex (points, t.Points._1);
            result[it++] = FindIndex (points, t.Points._2);
        }
        return result;

    }

    /// <summary>
    /// Matches by object reference first, then by exact coordinates, so among duplicate coordinates
    /// an earlier equal point can be returned. A point matched neither way gives -1.
    /// </summary>
    int FindIndex (Poly2Tri.Triangulation.Polygon.PolygonPoint[] points, Poly2Tri.Triangulation.TriangulationPoint toFind)
    {
        for (int i = 0; i < points.Length; ++i)
        {
            var p = points[i];
            if ((object)p == (object)toFind)
                return i;
            if (p.X != toFind.X) continue;
            if (p.Y != toFind.Y) continue;
            return i;
        }

        return -1;
    }
}
