/*
 * Central editor behaviour and state machine. It registers the editing states, keeps every block
 * by instance ID plus the selected subset, and each frame finds the visible block under the mouse
 * and outlines it. Selection changes go through Select, SwitchSelect and ClearSelect, which keep
 * the outlines in step with the dictionary. Templates and clipboard content are created as a
 * selected group, placed under Container and handed to MoveState. Clear and DeleteBlockInternal
 * remove blocks and reopen the connection points on neighbouring blocks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

// 编辑器：积木、选择、悬停与各编辑状态（挂在 Bind_Creator 上）
public partial class Creator : ByTheTale.StateMachine.MachineBehaviour
{
    public static Creator Instance;
    // 下一个实例 ID / 已创建积木数
    public static int InstanceCursor;

    public Dictionary<int, BlockInstance> Blocks = new Dictionary<int, BlockInstance>();
    public Dictionary<int, BlockInstance> SelectedBlocks = new Dictionary<int, BlockInstance>();

    public BlockInstance HoverBlock;
    public Vector3 HoverPoint;
    public bool ShowHover = true;
    // 展示模式：不可编辑
    public bool ShowMode;
    public Vector3 MouseDeltaMove;

    public GameObject Container;
    public GameObject Handler;
    public Light SideLight;
    public SelectingBox SelectionBox;
    public float GroundLevel = 0;
    // 模型包围盒的中心与尺寸（相机复位用）
    public Vector3 Center;
    public float R;

    Vector3 lastMousePosition;
    LineRenderer hoverBounding;

    public override void AddStates()
    {
        AddState<SelectState>();
        AddState<MoveState>();
        AddState<RotateState>();
        AddState<SimulateState>();
        AddState<HideState>();
        AddState<PaintState>();
        AddState<RenderState>();
        AddState<CloneState>();
        AddState<DeleteState>();
        AddState<ColorState>();
        // SelectState is the active state at start.
        SetInitialState<SelectState>();
    }

    public override void Awake()
    {
        Instance = this;
        // 拖动时被选积木的临时父物体；层 2 不参与射线检测
        Container = new GameObject("Container");
        Container.layer = 2;
        Container.AddComponent<BoxCollider>();
        Handler = new GameObject("Handler");
        LineRenderer line = Handler.AddComponent<LineRenderer>();
        line.positionCount = 2;
        line.startWidth = line.endWidth = 0.05f;
        Handler.SetActive(false);
        hoverBounding = new GameObject("HoverBounding").AddComponent<LineRenderer>();
        hoverBounding.startWidth = hoverBounding.endWidth = 0.03f;
        hoverBounding.startColor = hoverBounding.endColor = Color.yellow;
        hoverBounding.gameObject.SetActive(false);
        if (SideLight == null)
        {
            SideLight = new GameObject("SideLight").AddComponent<Light>();
            SideLight.type = LightType.Directional;
            SideLight.intensity = 0.5f;
            SideLight.transform.rotation = Quaternion.Euler(30, -120, 0);
            SideLight.enabled = false;
        }
        SelectionBox = new SelectingBox();
        base.Awake();
    }

    public override void Start()
    {
        // The data manager is initialised before base.Start runs.
        UIdataManager.Instance.InitData();
        lastMousePosition = Input.mousePosition;
        base.Start();
    }

    public override void Update()
    {
        // The delta is taken every frame, even in show mode, so it never spans several frames.
        MouseDeltaMove = Input.mousePosition - lastMousePosition;
        lastMousePosition = Input.mousePosition;
        HoverBlock = null;
        if (ShowHover && !ShowMode && !EventSystem.current.IsPointerOverGameObject())
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // Each pass tests only layer 9. A hit without a visible BlockInstance has its collider
            // switched off and the ray is cast again, so the loop ends at the first visible block
            // or when nothing is hit.
            while (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << 9))
            {
                BlockInstance block = hit.collider.GetComponent<BlockInstance>();
                if (block != null && block.Visible)
                {
                    HoverBlock = block;
                    HoverPoint = hit.point;
                    break;
                }
                // 隐藏的积木（移动结束后碰撞体会被重新打开）
                hit.collider.enabled = false;
            }
        }
        // Selected blocks already show their own outline, so the yellow box is drawn only for an
        // unselected block.
        if (HoverBlock != null && !SelectedBlocks.ContainsKey(HoverBlock.InstanceID))
        {
            Vector3[] points = BlockInstance.WireBox(HoverBlock.AABB);
            hoverBounding.positionCount = points.Length;
            hoverBounding.SetPositions(points);
            hoverBounding.gameObject.SetActive(true);
        }
        else
        {
            HideHoverBounding();
        }
        // In show mode the hover is cleared and no state update runs.
        if (!ShowMode)
            base.Update();
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public void HideHoverBounding()
    {
        hoverBounding.gameObject.SetActive(false);
    }

    // withHidden：隐藏的积木也选中（旋转时整组积木都会动）
    public void Select(BlockInstance block, bool withHidden = false)
    {
        if (!block.Visible && !withHidden)
            return;
        // Keying by instance ID means selecting the same block twice keeps one entry.
        SelectedBlocks[block.InstanceID] = block;
        block.ShowBounding(true, BoundingState.Selected);
    }

    public void SwitchSelect(BlockInstance block)
    {
        // Remove returns false when the block was not selected, and then the block is selected
        // instead.
        if (SelectedBlocks.Remove(block.InstanceID))
            block.ShowBounding(false, BoundingState.Selected);
        else
            Select(block);
    }

    public void ClearSelect()
    {
        foreach (var block in SelectedBlocks.Values)
        {
            // Skips entries whose object has already been destroyed.
            if (block != null)
                block.ShowBounding(false, BoundingState.Selected);
        }
        SelectedBlocks.Clear();
    }

    public Bounds SelectionBound
    {
        get
        {
            // With nothing selected, the result is empty bounds at the origin.
            Bounds bound = new Bounds();
            bool first = true;
            foreach (var block in SelectedBlocks.Values)
            {
                // The first block seeds the box, because growing the default bounds would stretch
                // the box to the origin.
                if (first)
                    bound = block.AABB;
                else
                    bound.Encapsulate(block.AABB);
                first = false;
            }
            return bound;
        }
    }

    // 新建文档：删除所有积木，清空选择与撤销记录
    public void Clear()
    {
        ClearSelect();
        // A copy is iterated because DeleteBlockInternal removes entries from Blocks, which would
        // break the enumeration.
        foreach (var block in Blocks.Values.ToList())
            DeleteBlockInternal(block);
        HoverBlock = null;
        HideHoverBounding();
        ActionQueue.Clear();
        Document = new Creation();
        Center = Vector3.zero;
        R = 0;
    }

    public BlockInstance CreateBlockByNode(BlockNode node, int instanceId)
    {
        BlockInstance block = BlockInstanceManager.Create(node.BlockId, node.MaterialId);
        block.InstanceID = instanceId;
        block.transform.position = node.Position;
        block.transform.rotation = node.Rotation;
        block.Load();
        return block;
    }

    public void DeleteBlockInternal(BlockInstance block)
    {
        var connected = new List<BlockInstance>();
        // Neighbours are gathered while the block still exists and its connections can be read.
        block.GetConnectBlock(connected);
        Blocks.Remove(block.InstanceID);
        // 立即停用，本帧的物理查询不再命中它
        block.gameObject.SetActive(false);
        Destroy(block.gameObject);
        // 相连积木上被它占用的连接点重新打开
        foreach (var other in connected)
            other.ReCalculateConnectiveActivity();
    }

    // cloneMode：放下后回到复制状态
    public void CreateTemplate(Template t, bool cloneMode)
    {
        ClearSelect();
        foreach (var node in t.Blocks)
        {
            BlockInstance block = CreateBlockByNode(node, 0);
            Select(block);
        }
        Structile.Helper.Reset(Container.transform);
        Container.transform.position = Helper.BottomCenter(SelectionBound);
        foreach (var block in SelectedBlocks.Values)
        {
            block.transform.parent = Container.transform;
            // The scale is forced to 1 after reparenting under Container.
            block.transform.localScale = new Vector3(1, 1, 1);
        }
        MoveState move = GetState<MoveState>();
        // The first selected block becomes the dragged block, and the mode flags are set on the
        // state object before switching to it.
        move.DraggingBlock = SelectedBlocks.Values.First();
        move.CreateMode = true;
        move.CloneMode = cloneMode;
        ChangeState<MoveState>();
    }

    public void CreateClipboard(Template t)
    {
        CreateTemplate(t, false);
    }

    public void ResetCamera()
    {
        if (Blocks.Count > 0)
        {
            // The box is grown from the first block's bounds, and R is its diagonal length.
            Bounds bound = Blocks.Values.First().AABB;
            foreach (var block in Blocks.Values)
                bound.Encapsulate(block.AABB);
            Center = bound.center;
            R = bound.size.magnitude;
        }
        ModelCamera cam = Camera.main.GetComponent<ModelCamera>();
        cam.Target.transform.position = Center;
        // Example: R 10 gives 15, which is raised to the minimum of 20; R 40 gives 60. With no
        // blocks, the last Center and R are reused.
        cam.Distance = Mathf.Max(R * 1.5f, 20f);
    }
}
