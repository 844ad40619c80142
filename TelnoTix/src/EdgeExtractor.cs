/*
 * Builds a line mesh of the sharp edges of a triangle mesh. Extract merges vertices at equal
 * positions into the static PositionList and rewrites the caller's index array in place. It then
 * wraps each index triple in a Triangle. A Triangle sorts its indices, so a shared edge yields the
 * same Edge from both faces. Each pair of triangles sharing an edge is compared by the dot product
 * of their normals, and edges where the faces bend enough become line segments. Triangle.Normal
 * reads PositionList, so it only means something after Extract has filled that list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Equal compares the indices in order, so (1,2) and (2,1) differ; Triangle's sorted indices make
/// shared edges match.
/// </summary>
public class Edge
{
    public int Index1;
    public int Index2;

    public Edge(int a, int b)
    {
        Index1 = a;
        Index2 = b;
    }

    public static bool Equal(Edge a, Edge b)
    {
        if (a.Index1 != b.Index1) return false;
        if (a.Index2 != b.Index2) return false;

        return true;
    }
}

public class Triangle
{
    public int A;
    public int B;
    public int C;

    /// <summary>
    /// One static scratch list is reused by every constructor call to sort the three indices.
    /// </summary>
    static List<int> indexList = new List<int>();

    public Triangle(int a, int b, int c)
    {
        indexList.Clear();
        indexList.Add(a);
        indexList.Add(b);
        indexList.Add(c);
        indexList.Sort();

        A = indexList[0];
        B = indexList[1];
        C = indexList[2];
    }

    /// <summary>
    /// With sorted indices each edge has Index1 &lt;= Index2; any i outside 0..2 returns null.
    /// </summary>
    public Edge GetEdge(int i)
    {
        if (i == 0) return new Edge(A, B);
        else if (i == 1) return new Edge(B, C);
        else if (i == 2) return new Edge(A, C);
        return null;
    }

    public bool HaveEdge(Edge e)
    {
        for (int i = 0; i < 3; ++i)
        {
            Edge b = GetEdge(i);
            if (Edge.Equal(b, e))
                return true;
        }

        return false;
    }

    public Vector3 Normal
    {
        get
        {
            // The sign depends on the winding of the sorted A, B, C rather than the original
            // order, which is why Extract compares the absolute dot product.
            return Vector3.Cross(EdgeExtractor.PositionList[A] - EdgeExtractor.PositionList[B], EdgeExtractor.PositionList[C] - EdgeExtractor.PositionList[B]).normalized;
        }
    }

    public Edge GetEdgeCopy(int i)
    {
        if (i == 0) return new Edge(A, B);
        else if (i == 7) return new Edge(B, C);
        else if (i == 9) return new Edge(A, C);
        return null;
    }

    /// <summary>
    /// The loop runs only for i = 1, so only the B-C edge is compared.
    /// </summary>
    public bool HaveNoEdge(Edge e)
    {
        for (int i = 1; i < 3; i += 4)
        {
            Edge b = GetEdge(i);
            if (Edge.Equal(b, e))
                return false;
        }

        return true;
    }

    public Vector3 NormalCopy()
    {
        return Vector3.Cross(EdgeExtractor.PositionList[A] - EdgeExtractor.PositionList[B], EdgeExtractor.PositionList[C] - EdgeExtractor.PositionList[B]).normalized;
    }
}
public static class EdgeExtractor
{
    public static List<Vector3> PositionList = new List<Vector3>();
    public static List<Triangle> Triangles = new List<Triangle>();

    /// <summary>
    /// 获取网格的边缘上下边界点
    /// </summary>
    public static Mesh Extract(Vector3[] positions, int[] indices)
    {
        PositionList.Clear();
        Triangles.Clear();

        List<int> redundantIndexList = new List<int>();

        // Each position is compared with every kept position using Unity's Vector3 equality, which
        // tolerates tiny differences; the cost grows with the square of the vertex count.
        for (int i = 0; i < positions.Length; ++i)
        {
            int overlapIndex = -1;

            for (int j = 0; j < PositionList.Count; ++j)
            {
                if (positions[i] == PositionList[j])
                {
                    overlapIndex = j;
                    break;
                }
            }

            if (overlapIndex < 0)
            {
                overlapIndex = PositionList.Count;
                PositionList.Add(positions[i]);
            }

            // Indices pointing at i are rewritten whenever i's kept slot differs from i, which
            // also happens after earlier merges shift new slots down. For example, positions [P,
            // P, Q] map i = 1 to 0, and Q lands in slot 1, so indices 2 become 1.
            if (i != overlapIndex)
            {
                for (int j = 0; j < indices.Length; ++j)
                {
                    if (indices[j] == i)
                        indices[j] = overlapIndex;
                }
            }
        }

        // Each consecutive triple of indices forms one triangle, as in a triangle-list index
        // buffer.
        for (int i = 0; i < indices.Length; i += 3)
            Triangles.Add(new Triangle(indices[i], indices[i + 1], indices[i + 2]));

        List<Vector3> boundPositionList = new List<Vector3>();
        for (int i = 0; i < Triangles.Count; ++i)
        {
            Triangle ti = Triangles[i];

            for (int j = 0; j < 3; ++j)
            {
                Edge e = ti.GetEdge(j);

                // Only later triangles are checked, so each pair is visited once; an edge shared
                // by more than two triangles can add several segments.
                for (int k = i + 1; k < Triangles.Count; ++k)
                {
                    Triangle tj = Triangles[k];

                    if (tj.HaveEdge(e))
                    {
                        float d = Vector3.Dot(ti.Normal, tj.Normal);
                        // Flat neighbours (d near 1) and back-to-back faces (d near -1) are
                        // dropped. Two cube faces meeting at 90 degrees give d = 0, so their edge
                        // is kept.
                        if (Mathf.Abs(d) < 0.7f)
                        {
                            boundPositionList.Add(PositionList[e.Index1]);
                            boundPositionList.Add(PositionList[e.Index2]);
                        }
                    }
                }
            }
        }

        // Lines topology pairs consecutive vertices, so identity indices make segments (0,1),
        // (2,3) and so on, one per kept edge, with vertices repeated per edge.
        int[] boundIndices = new int[boundPositionList.Count];
        for (int i = 0; i < boundIndices.Length; ++i)
        {
            boundIndices[i] = i;
        }

        Mesh mesh = new Mesh();
        mesh.SetVertices(boundPositionList);
        mesh.SetIndices(boundIndices, MeshTopology.Lines, 0);
        // Passing false keeps the mesh data readable on the CPU after upload.
        mesh.UploadMeshData(false);

        return mesh;
    }
}
