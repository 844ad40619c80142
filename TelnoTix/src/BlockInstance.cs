/*
 * Builds one placed block from its part ID. It reads the part's bounding box from a cached XML
 * primitive and turns that box into a box-shaped body mesh, an outline mesh, a selection collider
 * and a slightly smaller collision box, then sets up connections and registers the block in
 * Creator.Instance.Blocks under an instance ID. Load must run first, because Visible, SetMaterial,
 * SetFitState and AABB rely on the renderers, collider and box it fills in. Preview copies stop
 * after the body and outline, and physics copies stop after the collision box. Only ordinary
 * blocks get connections, an ID and a registry entry, which OnDestroy removes again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

// 场景中的一块积木：name 为零件 ID，子物体 Base（本体）、EdgeModel（轮廓线）、Collision（第 8 层碰撞盒）
public partial class BlockInstance : MonoBehaviour
{
    public enum BlockLineType
    {
        Fixed = 0,
        Axial = 1,
        Full = 2,
    }

    public int InstanceID { get; set; }
    public BlocksTable.Row Ref;
    public string MaterialId;
    public Renderer EdgeRender;
    public Collider Collider;
    public BoxCollider CollisionBox;
    // 预览用的副本 / 物理模拟的副本：不登记到 Creator.Blocks
    public bool ShowMode;
    public bool SimulateMode;

    /// <summary>
    /// Parsed primitives, keyed by part ID, shared by every block and kept for as long as the
    /// program runs.
    /// </summary>
    static Dictionary<string, LEGOPrimitive> primitives = new Dictionary<string, LEGOPrimitive>();
    /// <summary>
    /// Six faces of four corner indices each; every face gets its own four vertices, so
    /// RecalculateNormals gives flat normals per face.
    /// </summary>
    static readonly int[] quads = { 0, 1, 2, 3, 4, 7, 6, 5, 0, 4, 5, 1, 2, 6, 7, 3, 3, 7, 4, 0, 1, 5, 6, 2 };
    /// <summary>
    /// Edges 1-5, 2-6 and 3-7 are walked twice, so one unbroken line can cover all twelve edges
    /// without a jump.
    /// </summary>
    static readonly int[] wirePath = { 0, 1, 2, 3, 0, 4, 5, 1, 5, 6, 2, 6, 7, 3, 7, 4 };

    Bounds box;
    Renderer baseRender;
    Color color = Color.white;
    bool visible = true;
    LineRenderer bounding;

    public bool Visible
    {
        get { return visible; }
        set
        {
            visible = value;
            baseRender.enabled = value;
            // The outline also stays hidden while Global.ShowOutline is off, even when the block
            // itself is visible.
            EdgeRender.enabled = value && Global.ShowOutline;
            Collider.enabled = value;
        }
    }

    // 当前姿态下积木包围盒的世界轴对齐包围盒
    public Bounds AABB
    {
        get
        {
            // Starting from a zero-size box at one transformed corner and encapsulating all eight
            // gives the smallest world box around the rotated block; for example, a 2 by 1
            // footprint turned 90 degrees about Y yields a 1 by 2 box.
            Bounds b = new Bounds(transform.TransformPoint(box.min), Vector3.zero);
            foreach (var p in Corners(box))
                b.Encapsulate(transform.TransformPoint(p));
            return b;
        }
    }

    public void Load()
    {
        // The GameObject name must be the part ID, since it selects both the table row and the
        // primitive asset.
        Ref = UIdataManager.Instance.GetBlockRow(name);
        LEGOPrimitive prim = GetPrimitive(name);
        var a = prim.GeometryBounding.AABB;
        box.SetMinMax(new Vector3(a.minX, a.minY, a.minZ), new Vector3(a.maxX, a.maxY, a.maxZ));

        // The root must already carry a BoxCollider; it is resized to the part box and serves as
        // the selection collider.
        BoxCollider selection = GetComponent<BoxCollider>();
        selection.center = box.center;
        selection.size = box.size;
        Collider = selection;

        // 本体：包围盒大小的长方体；轮廓：其棱边
        Vector3[] corners = Corners(box);
        Vector3[] vertices = quads.Select(i => corners[i]).ToArray();
        // Two triangles per face, (0,1,2) and (0,2,3), offset by four vertices per face; face 2
        // therefore uses vertices 8 to 11.
        int[] triangles = new int[36];
        for (int q = 0; q < 6; q++)
        {
            int[] t = { 0, 1, 2, 0, 2, 3 };
            for (int k = 0; k < 6; k++)
                triangles[q * 6 + k] = q * 4 + t[k];
        }
        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        Transform baseModel = transform.Find("Base");
        baseModel.GetComponent<MeshFilter>().mesh = mesh;
        baseRender = baseModel.GetComponent<Renderer>();
        baseRender.material = new Material(Shader.Find("Standard"));

        Transform edge = transform.Find("EdgeModel");
        // The extractor is given its own copy of the index array, kept apart from the array
        // assigned to the body mesh.
        edge.GetComponent<MeshFilter>().mesh = EdgeExtractor.Extract(vertices, (int[])triangles.Clone());
        EdgeRender = edge.GetComponent<Renderer>();
        EdgeRender.material = new Material(Shader.Find("Unlit/Color"));
        EdgeRender.material.color = Color.black;

        // This runs after baseRender exists because SetMaterial writes its material colour;
        // Visible likewise needs all three components assigned above.
        SetMaterial(MaterialId);
        Visible = true;
        if (ShowMode)
        {
            // 预览副本不参与选择与碰撞
            Collider.enabled = false;
            return;
        }

        GameObject collision = new GameObject("Collision");
        collision.layer = 8;
        collision.transform.SetParent(transform, false);
        CollisionBox = collision.AddComponent<BoxCollider>();
        CollisionBox.center = box.center;
        // The box is 0.04 smaller on each axis, that is 0.02 per face, so two blocks sitting face
        // to face leave a gap between their collision boxes.
        CollisionBox.size = box.size - new Vector3(0.04f, 0.04f, 0.04f);
        if (SimulateMode)
            return;
        CreateConnections(prim);

        // An ID of 0 means none yet, so a new one is drawn from the cursor. A loaded ID above the
        // cursor pushes the cursor forward: with cursor 5 and loaded ID 9, the cursor becomes 9
        // and the next new block gets 10.
        if (InstanceID == 0)
            InstanceID = ++Creator.InstanceCursor;
        else if (InstanceID > Creator.InstanceCursor)
            Creator.InstanceCursor = InstanceID;
        // This overwrites any block already stored under the same ID.
        Creator.Instance.Blocks[InstanceID] = this;
    }

    static LEGOPrimitive GetPrimitive(string partId)
    {
        LEGOPrimitive prim;
        // The asset path is Primitives/<part ID>. A missing asset throws FileNotFoundException,
        // and nothing is cached for that ID.
        if (!primitives.TryGetValue(partId, out prim))
        {
            TextAsset xml = Resources.Load<TextAsset>("Primitives/" + partId);
            if (xml == null)
                throw new FileNotFoundException("Primitives/" + partId);
            using (var reader = new StringReader(xml.text))
                prim = (LEGOPrimitive)new XmlSerializer(typeof(LEGOPrimitive)).Deserialize(reader);
            primitives[partId] = prim;
        }
        return prim;
    }

    // 长方体的 8 个角：0-3 底面，4-7 顶面
    static Vector3[] Corners(Bounds b)
    {
        Vector3 n = b.min, x = b.max;
        var c = new Vector3[8];
        for (int i = 0; i < 8; i++)
            c[i] = new Vector3((i + 1) % 4 < 2 ? n.x : x.x, i < 4 ? n.y : x.y, i % 4 < 2 ? n.z : x.z);
        return c;
    }

    // 长方体 12 条棱的折线（16 个点）
    public static Vector3[] WireBox(Bounds b)
    {
        Vector3[] c = Corners(b);
        return wirePath.Select(i => c[i]).ToArray();
    }

    public BlockNode Save()
    {
        BlockNode node = new BlockNode();
        node.BlockId = Ref.ID;
        node.InstanceId = InstanceID;
        node.Position = transform.position;
        node.Rotation = transform.rotation;
        node.MaterialId = MaterialId;
        // A non-numeric Assemble value leaves AssemblyId at 0.
        int.TryParse(Ref.Assemble, out node.AssemblyId);
        return node;
    }

    public void SetMaterial(string materialId)
    {
        // The ID is stored even when no colour row matches, so Save still writes it back.
        MaterialId = materialId;
        ColorTable.Row row = UIdataManager.Instance.ColorTable.Find_ID(materialId);
        if (row == null)
        {
            Debug.LogError("Unknown material " + materialId);
            return;
        }
        // 颜色写作 "(r.g.b)"，0-255
        string[] rgb = row.Color.Trim('(', ')', 'R', '*').Split('.');
        color = new Color(int.Parse(rgb[0]) / 255f, int.Parse(rgb[1]) / 255f, int.Parse(rgb[2]) / 255f, row.Type == "Transparent" ? 0.5f : 1f);
        // The colour is kept in a field so SetFitState can restore it.
        baseRender.material.color = color;
    }

    public void ShowBounding(bool show, BoundingState state)
    {
        // The frame object is created on the first call that shows it; a hide request before that
        // does nothing.
        if (bounding == null)
        {
            if (!show)
                return;
            bounding = new GameObject("Bounding").AddComponent<LineRenderer>();
            bounding.transform.SetParent(transform, false);
            bounding.useWorldSpace = false;
            bounding.startWidth = bounding.endWidth = 0.03f;
            Bounds b = box;
            // Expand grows the size, so each face moves out by 0.02 and the frame sits just
            // outside the body; local space keeps the frame attached as the block moves.
            b.Expand(0.04f);
            Vector3[] points = WireBox(b);
            bounding.positionCount = points.Length;
            bounding.SetPositions(points);
        }
        // Selected blocks get a light blue frame, and every other state gets green.
        bounding.startColor = bounding.endColor = state == BoundingState.Selected ? new Color(0.2f, 0.6f, 1f) : Color.green;
        bounding.gameObject.SetActive(show);
    }

    // 移动或旋转中关闭自己的碰撞盒和连接点，避免与自身相撞、吸附到自己的连接点上
    public void SetState(bool moving)
    {
        CollisionBox.enabled = !moving;
        if (moving)
            DeactiveAllConnection();
        else
            ActiveAllConnection();
    }

    public void SetFitState(bool fit)
    {
        // A block that doesn't fit is tinted 60% of the way to red; passing fit restores the
        // stored material colour.
        baseRender.material.color = fit ? color : Color.Lerp(color, Color.red, 0.6f);
    }

    void OnDestroy()
    {
        if (ShowMode || SimulateMode || Creator.Instance == null)
            return;
        BlockInstance registered;
        // The entry is removed only if it still points at this block, since Load lets a later
        // block take over the same ID.
        if (Creator.Instance.Blocks.TryGetValue(InstanceID, out registered) && registered == this)
            Creator.Instance.Blocks.Remove(InstanceID);
    }
}
