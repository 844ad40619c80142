/*
 * Drives the interactive drag of the selected blocks. On entry it fits the Creator's Container
 * collider around the selection, turns off every block collider and collects the selection's open
 * connections. Each frame Execute reads mouse, touch and keys, and calls PlaceSelectBlocks when
 * the pointer moves. PlaceSelectBlocks either drops the Container on the ground plane, snapped to
 * the grid, or runs SearchAllPose, which sweeps each open connection toward matching connections
 * and lets the type-specific ConnectEval build scored candidate poses. Candidates persist in
 * _cadidatePoses until entry, exit or a rotation, and Exit pushes a create or move action unless
 * Cancel set _isEsc.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ByTheTale.StateMachine;
using ZenFulcrum.EmbeddedBrowser;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

public class MoveState : State
{
    /// <summary>
    /// Screen position recorded on mouse-down while _firstMove is set; Execute compares it on
    /// mouse-up to tell a click, which drops the blocks, from a drag.
    /// </summary>
    private Vector3 _mousePoint = new Vector3();
    /// <summary>
    /// Open connections of the selected blocks, gathered in Enter; SearchAllPose uses them as the
    /// source of every connection search, and poses save or load their comfortable state against
    /// this list.
    /// </summary>
    private List<ConnectivityScript> _selectedConnection = new List<ConnectivityScript>();
    /// <summary>
    /// Block whose offset from the Container feeds the grid snap in AlignGridRound; it is
    /// dereferenced there without a check, so it must be set before any ground placement runs.
    /// </summary>
    public BlockInstance DraggingBlock;
    /// <summary>
    /// When true the selection is newly created: Enter skips the move record and connectivity
    /// reset, Cancel deletes the blocks, and Exit pushes a CreateBlockAction.
    /// </summary>
    public bool CreateMode;
    /// <summary>
    /// Sends drop and cancel back to CloneState instead of SelectState, and makes Exit clear the
    /// selection.
    /// </summary>
    public bool CloneMode;

    /// <summary>
    /// Candidate Container poses found so far; GetPose and AddPose binary-search it, while
    /// SearchAllPose re-sorts it by score at the end, so it must be put back in default order
    /// before the next lookup.
    /// </summary>
    List<Pose> _cadidatePoses = new List<Pose>();
    /// <summary>
    /// Unselected blocks highlighted as connected to the chosen pose; HideConnectEffect and Exit
    /// clear it.
    /// </summary>
    List<BlockInstance> _connectBlocks = new List<BlockInstance>();
    /// <summary>
    /// Distinct target fields hit by the per-point raycasts in SearchFieldConnectivityPoseByPoints;
    /// being a set, a field hit by several points is scored once, and the method empties it when
    /// done.
    /// </summary>
    HashSet<ConnectivityFieldScript> _rayCastData = new HashSet<ConnectivityFieldScript>();

    /// <summary>
    /// Reused buffer for BoxCastNonAlloc; a cast reports at most 256 hits and drops the rest.
    /// </summary>
    private RaycastHit[] BoxHit = new RaycastHit[256];

    /// <summary>
    /// Helper object holding one connectivity component of each type; a ConnectEval copies the
    /// source connection onto it, parents it to the target and moves it into place.
    /// </summary>
    private GameObject Handle;
    /// <summary>
    /// Helper that starts at the Container's pose and is parented under Handle, so moving Handle
    /// yields the Container pose that makes the connection.
    /// </summary>
    private GameObject Attach;    

    /// <summary>
    /// Undo record built in Enter from the selected blocks, finished and pushed in Exit; it is only
    /// built when CreateMode is false.
    /// </summary>
    private MoveBlockAction _moveBlockAction;
    /// <summary>
    /// Container pose at entry, restored by Cancel when not creating.
    /// </summary>
    private Vector3 _oldPosition;
    private Quaternion _oldRotation;

    /// <summary>
    /// User-chosen Container rotation, changed by the arrow keys; each search resets the Container
    /// to it before casting, because earlier evaluations leave the Container in the last
    /// candidate's rotation.
    /// </summary>
    private Quaternion _rotationChanged;

    /// <summary>
    /// Union of the unselected blocks' AABBs, built in Enter and merged with the Container bounds
    /// to size the grid; it starts as a zero-size box at the origin, so the origin is always inside
    /// it.
    /// </summary>
    private Bounds _nonSelectedBlockBounds;

    /// <summary>
    /// Set by Cancel so Exit pushes no undo action.
    /// </summary>
    private bool _isEsc = false;
    /// <summary>
    /// Whether the current pose fits; a click drops the blocks only while it is true, and Tab
    /// cycling requires it.
    /// </summary>
    private bool _fitState = false;
    /// <summary>
    /// Set by every ground placement, including the one EvalGroundPose makes during a search; Tab
    /// cycling is skipped while it is true.
    /// </summary>
    private bool _rayCastGround = false;

    /// <summary>
    /// Counters reset by SearchAllPose and read only by its debug log.
    /// </summary>
    private int _rayCount = 0;
    private int _collisionCount = 0;
    private int _connectioncount = 0;

    /// <summary>
    /// Position in the score-sorted candidates for Tab cycling; each placement resets it to 0, so
    /// the first Tab goes to the second-ranked pose.
    /// </summary>
    private int _groundMoveIndex = 0;

    /// <summary>
    /// Blocks that were not visible at entry; their connections are switched off before each cast
    /// and their open ones switched back on inside each ConnectEval.
    /// </summary>
    List<BlockInstance> _hideConnectionBlocks = new List<BlockInstance>();

    /// <summary>
    /// While false, a mouse-up only sets it instead of dropping, so a drag ends without placing the
    /// blocks.
    /// </summary>
    bool _firstMove;
    /// <summary>
    /// Builds the Handle and Attach helpers once; Handle gets one component per connectivity type
    /// so each ConnectEval overload can set up the matching one.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        Handle = new GameObject(RegexConverter.WriqteBlmockAssemble("吜哷哺哰哸哳", 22885));
        Handle.AddComponent<ConnectivityFieldScript>();
        Handle.AddComponent<ConnectivityAxelScript>();
        Handle.AddComponent<ConnectivityFixedScript>();
        Handle.AddComponent<ConnectivityHingeScript>();
        Handle.AddComponent<ConnectivityBallScript>();
        Attach = new GameObject(ReferenceLoopHandling.ReaqdBlockMeswh("꣯꣸꣡꣼ꣳ\uA8CB", 42222));
    }

	public override void Enter()
    {
        // Order matters below: connectivity is reset and marked dirty before the selected blocks
        // get SetState(true), and updated afterwards; in create mode each selected block
        // recalculates its own activity instead.
        base.Enter();

        Creator.ShowHover = false;
        _isEsc = false;
        _oldPosition = Container.transform.position;
        _oldRotation = Container.transform.rotation;
        // In touch or create mode the first release may drop; a move started by a mouse press
        // waits for one release first.
        if (Global.TouchMode) _firstMove = true;
        else _firstMove = CreateMode;

        if (CreateMode == false)
        {
            _moveBlockAction = new MoveBlockAction(Creator.SelectedBlocks.Values);
        }

        var creator = GetMachine<Creator>();

        if (CreateMode == false)
        {
            ConnectivityManager.Reset();
            ConnectivityManager.MarkDirty(creator.SelectedBlocks.Values);
        }
        // Grows a zero-size box at the Container's position by each selected block's AABB and fits
        // the Container's BoxCollider to it as an offset; PlaceSelectBlocks sweeps this box.
        // Example: Container at (10,0,0) and union center (12,1,0) give collider center (2,1,0).
        Bounds selectedBounds = new Bounds(creator.Container.transform.position, new Vector3());
        foreach (var item in creator.SelectedBlocks.Values)
        {
            item.ShowBounding(false, BoundingState.Selected);
            item.SetState(true);
            selectedBounds.Encapsulate(item.AABB);
        }
        creator.Container.GetComponent<BoxCollider>().center = selectedBounds.center - creator.Container.transform.position;
        creator.Container.GetComponent<BoxCollider>().size = selectedBounds.size;

        if (CreateMode == false)
        {
            ConnectivityManager.Update();
        }
        else
        {
            foreach (var item in creator.SelectedBlocks.Values)
            {
                item.ReCalculateConnectiveActivity();
            }
        }

        // Each block's close connections are turned off for the drag, and invisible blocks are
        // remembered so their connections can be toggled during searches.
        _nonSelectedBlockBounds = new Bounds();
        _hideConnectionBlocks.Clear();
        foreach (var item in Creator.Blocks.Values)
        {
            if (Creator.SelectedBlocks.ContainsKey(item.InstanceID) == false)
            {
                _nonSelectedBlockBounds.Encapsulate(item.AABB);
            }

            item.DeactiveCloseConnection();
            if (item.Visible == false)
            {
                _hideConnectionBlocks.Add(item);
            }
        }
        // Current rotation becomes the base for every search until an arrow key changes it.
        _rotationChanged = Container.transform.rotation;
        // Block colliders stay off for the whole drag; Exit turns them back on.
        foreach (var item in creator.Blocks.Values)
        {
            item.Collider.enabled = false;
        }

        // Only open connections can form new links, so only those are searched.
        _selectedConnection.Clear();
        foreach (var item in creator.SelectedBlocks.Values)
        {
            foreach (var connect in item.Connections)
            {
                if (connect.IsOpen == true)
                {
                    _selectedConnection.Add(connect);
                }
            }
        }
        _cadidatePoses.Clear();

        // With a mouse the blocks jump under the cursor at once; in touch mode placement waits for
        // the first drag.
        if (Global.TouchMode == false) PlaceSelectBlocks();
    }

	/// <summary>
	/// With exactly one selected block, field searches evaluate every box-cast hit instead of one
	/// hit or per-point rays.
	/// </summary>
	public bool IsSoloMode
    {
        get { return Creator.SelectedBlocks.Count == 1; }
    }

	/// <summary>
	/// In create mode the new blocks are deleted and the selection emptied, so Exit has nothing to
	/// unparent or record; otherwise the Container returns to its entry pose. _isEsc is set first
	/// so the Exit that follows the state change pushes no action.
	/// </summary>
	public void Cancel()
    {
        _isEsc = true;
        if (CreateMode)
        {
            foreach (var item in GetMachine<Creator>().SelectedBlocks.Values)
            {
                Creator.DeleteBlockInternal(item);
            }
            Creator.SelectedBlocks.Clear();
        }
        else
        {
            Container.transform.position = _oldPosition;
            Container.transform.rotation = _oldRotation;
        }

        if (CloneMode)
        {
            Creator.ClearSelect();
            Creator.ChangeState<CloneState>();
        }
        else
        {
            Creator.ChangeState<SelectState>();
        }
    }

    /// <summary>
    /// Reverses Enter: colliders and connections on again, selection boxes restored, each selected
    /// block unparented from the Container, then the selection's connectivity is updated. An action
    /// is pushed only when not cancelled; CreateMode and CloneMode are cleared so a later entry is
    /// a plain move unless a caller sets them again.
    /// </summary>
    public override void Exit()
    {
        base.Exit();

        foreach (var item in Creator.Blocks.Values)
        {
            item.Collider.enabled = true;
            item.ActiveAllConnection();
        }
        foreach (var item in Creator.SelectedBlocks.Values)
        {
            item.ShowBounding(true, BoundingState.Selected);
            item.SetState(false);
            // Unparenting keeps each block's world placement, so the blocks stay where the drag
            // left them.
            item.transform.parent = null;
        }
        ConnectivityManager.UpdateSelection();
        _selectedConnection.Clear();
        _cadidatePoses.Clear();
        foreach (var item in _connectBlocks)
        {
            item.ShowBounding(false, BoundingState.Selected);
        }
        _connectBlocks.Clear();
        _hideConnectionBlocks.Clear();

        if (_isEsc == false)
        {
            if (CreateMode == true)
            {
                var action = new CreateBlockAction(Creator.SelectedBlocks.Values);
                Creator.ActionQueue.Push(action);
            }
            else
            {
                // Captures the moved blocks' end state before the action joins the undo queue.
                _moveBlockAction.FinishMove(Creator.SelectedBlocks);
                Creator.ActionQueue.Push(_moveBlockAction);
            }
        }

        if (CloneMode)
        {
            Creator.ClearSelect();
        }
        CreateMode = false;

        Creator.ShowHover = true;
        CloneMode = false;
    }

    public Creator Creator
    {
        get { return GetMachine<Creator>(); }
    }

    public GameObject Container
    {
        get { return GetMachine<Creator>().Container; }
    }

    /// <summary>
    /// Stores the flag and passes it on to each selected block's own SetFitState.
    /// </summary>
    public void SetFitState(bool isFit)
    {
        _fitState = isFit;
        foreach (var item in GetMachine<Creator>().SelectedBlocks.Values)
        {
            item.SetFitState(isFit);
        }
    }

    /// <summary>
    /// A pose is collision-free only if every selected block passes its body check, then every
    /// block passes its stud check; the first failure returns false.
    /// </summary>
    public bool CheckCollision(Pose pose)
    {
        _rayCount++;
        foreach (var block in GetMachine<Creator>().SelectedBlocks.Values)
        {
            if (block.CheckCollision(pose) == false) return false;
        }

        foreach (var block in GetMachine<Creator>().SelectedBlocks.Values)
        {
            if (block.CheckMovingStudCollision(pose) == false) return false;
        }

        return true;
    }

    /// <summary>
    /// Sums the selected blocks' connection scores, and any negative score makes the whole pose -1.
    /// Example: scores 2, 0, 3 give 5; scores 2 then -1 return -1 without checking the rest.
    /// </summary>
    public int CheckConnection(Pose pose)
    {
        _collisionCount++;
        int result = 0;
        foreach (var block in GetMachine<Creator>().SelectedBlocks.Values)
        {
            int score = block.CheckConnection(pose);

            if (score < 0) return -1;
            result += score;
        }

        return result;
    }

    /// <summary>
    /// Removes the highlight from the blocks marked by the last ShowConnectEffect.
    /// </summary>
    public void HideConnectEffect()
    {
        foreach (var item in _connectBlocks)
        {
            item.ShowBounding(false, BoundingState.Selected);
        }
        _connectBlocks.Clear();
    }

    /// <summary>
    /// Each selected block adds its connected blocks to _connectBlocks, and all of them are then
    /// drawn with the Connected bounding state.
    /// </summary>
    public void ShowConnectEffect()
    {
        foreach (var item in GetMachine<Creator>().SelectedBlocks.Values)
        {
            item.GetConnectBlock(_connectBlocks);
        }
        foreach (var item in _connectBlocks)
        {
            item.ShowBounding(true, BoundingState.Connected);
        }
    }

    void DeactiveHideConnection()
    {
        foreach (var item in _hideConnectionBlocks)
        {
            item.DeactiveAllConnection();
        }
    }

    /// <summary>
    /// Re-enables only the open connections of hidden blocks; called at the start of each
    /// ConnectEval so that pose's collision and connection checks see them.
    /// </summary>
    void ActiveHideConnection()
    {
        foreach (var item in _hideConnectionBlocks)
        {
            foreach (var connect in item.Connections)
            {
                if (connect.IsOpen == true)
                {
                    connect.Active();
                }
            }
        }
    }

	public override void Execute()
    {
        base.Execute();

        // Input over UI, or a multi-touch gesture, is ignored for this frame.
        if (Global.TouchMode == false && EventSystem.current.IsPointerOverGameObject()) return;
        else if (Global.TouchMode == true && Input.touchCount > 1)
        {
            return;
        }

        // Rotation keys are handled before the drop check, so a rotation and a drop in the same
        // frame place the rotated pose.
        ProcessRotate();

        if (Input.GetMouseButtonDown(0))
        {
            if (_firstMove == true)
            {
                _mousePoint = Input.mousePosition;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (_firstMove == true)
            {
                // A release at the press position counts as a click, and in touch mode any release
                // does; if the pose does not fit, the click is ignored and the drag goes on.
                // Either way the rest of the frame is skipped.
                if (Global.TouchMode || _mousePoint == Input.mousePosition)
                {
                    if (_fitState == true)
                    {
                        if (CloneMode) Creator.ChangeState<CloneState>();
                        else Creator.ChangeState<SelectState>();
                        Command.CmdDropSound();
                    }
                    return;
                }
            }
            // A release after dragging only arms the next release to drop.
            _firstMove = true;
        }

        // Placement reruns only when the Creator reports pointer movement this frame.
        if (GetMachine<Creator>().MouseDeltaMove.sqrMagnitude > 0)
        {
            PlaceSelectBlocks();
        }

        // Escape, or Ctrl with Z, cancels the drag.
        if (Input.GetKeyDown(KeyCode.Escape) ||
            (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && Input.GetKeyDown(KeyCode.Z))
        {
            Cancel();
        }

        // Steps to the next candidate in score order, wrapping with the modulo; an unacceptable
        // pose resets the index so the next Tab starts over from the second-ranked. Example: 5
        // candidates and index 4 give 5 % 5 = 0, the best pose.
        if (Input.GetKeyUp(KeyCode.Tab) && _fitState == true && _rayCastGround == false)
        {
            Debug.Log(RegexConverter.WriqteBlmockAssemble("葵葢董", 35312));
            _groundMoveIndex++;
            var groundPose = _cadidatePoses[_groundMoveIndex % _cadidatePoses.Count];
            if (groundPose.Acceptable == true)
            {
                Container.transform.position = groundPose.Position;
                Container.transform.rotation = groundPose.Rotation;
            }
            else
            {
                _groundMoveIndex = 0;
            }
        }
    }

    /// <summary>
    /// Clears the search flags, restores the user rotation and moves a copy of the Container's
    /// collider box to the camera, keeping its offset. The box is swept along the mouse ray on
    /// layer 8 for twice the camera distance. Any hit runs SearchAllPose from the camera; no hit
    /// drops the Container on the ground and marks it fitting. Then the grid, Creator.Center and R
    /// are updated from the combined bounds.
    /// </summary>
    void PlaceSelectBlocks()
    {
        _groundMoveIndex = 0;
        _rayCastGround = false;
        _fitState = false;

        Container.transform.rotation = _rotationChanged;
        Bounds colliderBounds = Container.GetComponent<BoxCollider>().bounds;
        Vector3 offset = colliderBounds.center - Container.transform.position;
        // Sweeping from the camera with the selection's offset moves the selection's volume along
        // the view ray.
        colliderBounds.center = Camera.main.transform.position + offset;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        float rayCastDistance = Camera.main.GetComponent<ModelCamera>().Distance;

        HideConnectEffect();

        // The hit itself is not used; any hit just switches to the connection search.
        if (Physics.BoxCast(colliderBounds.center, colliderBounds.extents, ray.direction, out RaycastHit hit, Quaternion.identity, rayCastDistance * 2, 1 << 8))
        {
            SearchAllPose(Camera.main.transform.position);
        }
        else
        {
            PlaceOnGround();
            SetFitState(true);
        }

        // Beyond 255 on any axis the pose is unfit even if the search accepted it; e.g. x = 256
        // fails.
        if (Math.Abs(Container.transform.position.x) > 255 ||
            Math.Abs(Container.transform.position.y) > 255 ||
            Math.Abs(Container.transform.position.z) > 255)
        {
            SetFitState(false);
        }

        Bounds bound;
        bound = new Bounds();
        bound.Encapsulate(Container.GetComponent<BoxCollider>().bounds);
        bound.Encapsulate(_nonSelectedBlockBounds);

        // Grid spans the x and z extent of the selection and the other blocks, at height 0.
        Grid.Instance.UpdateGrid(bound.min.x, bound.max.x, bound.min.z, bound.max.z, 0);
        Creator.Center = bound.center;
        Creator.R = bound.size.magnitude;
    }

    /// <summary>
    /// Intersects the mouse ray with a horizontal plane raised so the Container's collider bottom
    /// rests at GroundLevel, then grid-snaps the hit. Example: Container y 5 and bounds min y 4
    /// give addY 1; with GroundLevel 0 the plane is y = 1, so the pivot lands at 1 and the bottom
    /// at 0. If the ray misses the plane, the Container stays put.
    /// </summary>
    void PlaceOnGround()
    {
        _rayCastGround = true;
        Container.transform.rotation = _rotationChanged;
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        float addY = Container.transform.position.y - Container.GetComponent<BoxCollider>().bounds.min.y;
        Plane groundPlane = new Plane(new Vector3(0,1,0), -(Creator.GroundLevel + addY));
        float distance = 0;
        if(groundPlane.Raycast(mouseRay, out distance))
        {
            var hitPoint = mouseRay.GetPoint(distance);
            AlignGridRound(hitPoint);
        }
    }

    void PlaceOnGround(int moveIndex)
    {
        _rayCastGround = true;
        Container.transform.rotation = _rotationChanged;
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        float addY = Container.transform.position.y - Container.GetComponent<BoxCollider>().bounds.min.y;
        Plane groundPlane = new Plane(new Vector3(0,1,0), -(Creator.GroundLevel + addY));
        float distance = 0;
        if(groundPlane.Raycast(mouseRay, out distance))
        {
            var hitPoint = mouseRay.GetPoint(distance);
            AlignGridRound(hitPoint);
        }
    }

    /// <summary>
    /// Finds the stored pose equal to a probe at pos under Pose's default comparison, whose
    /// rotation is a zero quaternion; returns null when none. Results hold only while the list is
    /// in that default order.
    /// </summary>
    Pose GetPose(Vector3 pos)
    {
        Pose temp = new Pose(pos, new Quaternion());
        int index = _cadidatePoses.BinarySearch(temp);
        if (index >= 0)
        {
            return _cadidatePoses[index];
        }
        return null;
    }

    /// <summary>
    /// BinarySearch returns the complement of the insertion point when absent, so ~index keeps the
    /// list sorted; e.g. -3 inserts at 2. An equal pose is not inserted and an error is logged.
    /// </summary>
    void AddPose(Pose pose)
    {
        int index = _cadidatePoses.BinarySearch(pose);
        if (index < 0)
        {
            _cadidatePoses.Insert(~index, pose);
        }
        else
        {
            Debug.LogError(RegexConverter.WriqteBlmockAssemble("똕뛴뛳똷뛧뛆뛂뛰", 47974));
        }
    }

    /// <summary>
    /// Rescores the candidates from the start point. Each stored pose is reset to -100 and each
    /// connection's comfortable count to 0. Every open connection that is not comfortable is
    /// searched by its type, and the ground pose is always evaluated last, so at least one pose
    /// exists when First() is taken. Poses are then ranked by CurrentValue, the Container takes the
    /// chosen one and the fit state follows its Acceptable flag.
    /// </summary>
    void SearchAllPose(Vector3 from)
    {
        _rayCount = 0;
        _collisionCount = 0;
        _connectioncount = 0;

        float debugTime = Time.realtimeSinceStartup;
        // the last search sorted the poses by score; GetPose/AddPose search them by position
        _cadidatePoses.Sort();
        foreach (var item in _cadidatePoses)
        {
            item.CurrentValue = -100;
        }
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        var creator = GetMachine<Creator>();
        foreach (var item in _selectedConnection)
        {
            item.Comfortable = 0;
        }
        foreach (var connect in _selectedConnection)
        {
            // A connection reporting comfortable is only counted; it gets no search of its own.
            if (connect.IsComfortable())
            {
                _connectioncount++;
                continue;
            }

            // Repeated inside the loop because each ConnectEval switches the hidden blocks' open
            // connections back on.
            DeactiveHideConnection();

            // Fields with zero activity are skipped; one selected block uses every box hit, a
            // field with holes casts a ray per connect point, and the rest use the nearest box
            // hit.
            if (connect.Type == ConnectivityType.Field)
            {
                var fcs = connect as ConnectivityFieldScript;
                if (fcs == null) continue;
                if (fcs.Activity == 0) continue;
                if (IsSoloMode == true)
                {
                    SearchFieldConnectivityPoseAllHits(from, fcs);
                }
                else if (fcs.FieldData.HaveHole == true)
                {
                    SearchFieldConnectivityPoseByPoints(from, fcs);
                }
                else
                {
                    SearchFieldConnectivityPose(from, fcs);
                }
            }

            if (connect.Type == ConnectivityType.Axel)
            {
                var fcs = connect as ConnectivityAxelScript;
                if (fcs == null) continue;
                SearchAxleConnectivityPose(from, fcs);
            }

            if (connect.Type == ConnectivityType.Fixed)
            {
                var fcs = connect as ConnectivityFixedScript;
                if (fcs == null) continue;
                SearchFixedConnectivityPose(from, fcs);
            }

            if (connect.Type == ConnectivityType.Hinge)
            {
                var fcs = connect as ConnectivityHingeScript;
                if (fcs == null) continue;
                SearchHingeConnectivityPose(from, fcs);
            }

            if (connect.Type == ConnectivityType.Ball)
            {
                var fcs = connect as ConnectivityBallScript;
                if (fcs == null) continue;
                SearchBallConnectivityPose(from, fcs);
            }
        }

        EvalGroundPose();

        // Descending order: the comparer returns 1 when a scores lower, so higher values come
        // first.
        _cadidatePoses.Sort((a, b) =>
        {
            if (a.CurrentValue < b.CurrentValue) return 1;
            else if (a.CurrentValue == b.CurrentValue) return 0;
            else return -1;
        });

        // Among poses scoring at least 1.0, the one nearest the camera replaces the top scorer,
        // but only when their ConnectionHash values differ. Example: top at distance 10 and a 1.2
        // pose at distance 6 with another hash, so the nearer one is used.
        Pose bestPose = _cadidatePoses.First();
        Pose betPose = bestPose;
        foreach (var pose in _cadidatePoses)
        {
            if (pose.CameraDistance < betPose.CameraDistance && pose.CurrentValue >= 1.0f)
            {
                betPose = pose;
            }
        }
        if (betPose != bestPose)
        {
            if(betPose.ConnectionHash != bestPose.ConnectionHash)
            bestPose = betPose;
        }
        Container.transform.position = bestPose.Position;
        Container.transform.rotation = bestPose.Rotation;
        // Only a pose scoring at least 1.0 highlights the blocks it connects to.
        if (bestPose.CurrentValue >= 1.0f)
        {
            ShowConnectEffect();
        }

        if (Global.DebugMode)
        {
            Debug.Log(ZenFulcrum.EmbeddedBrowser.Browser.fIsOnSelxf("ᇭᆇᆕᆙᆨᆗᆒᇠ", 8143) + _selectedConnection.Count + ZenFulcrum.EmbeddedBrowser.WebResources.WritreConnemctivityBall("monkey", 18404) + _connectioncount + RegexConverter.WriqteBlmockAssemble("plates", 14457) + bestPose.DebugInfo);
            Debug.Log(string.Format(ReferenceLoopHandling.ReaqdBlockMeswh("朶惡惊惟朋朴惘惙惙札朋惬望惮朋朻惘惤惖朿惒惤惧札惬朦惮朋朴惓惖惔惜朴惘惟惟惒惤惒惘惙札朋惬朚惮朋朴惓惖惔惜朴惘惙惙札朋惬朥惮朋情惖惤惦惟惧朞朋朴惘惟惟惒惤惒惘惙札朋惬朤惮朋朴惘惙惙惖惔惧札惬朧惮朋惆惤惖惇惒惞惖札朋惬朡惮朋", 27845), _selectedConnection.Count, _rayCount, _collisionCount, bestPose.CollisionValue, bestPose.ConnectionValue, _cadidatePoses.Count, Time.realtimeSinceStartup - debugTime));
        }

        SetFitState(bestPose.Acceptable);
    }

    /// <summary>
    /// Resets the Container to the start point and user rotation, then sweeps this connection's box
    /// collider along the mouse ray against its match layer. On a hit the Container advances by the
    /// hit distance, the target must pass IsFit, and it is scored only when its up axis is within
    /// about 45 degrees of this one (dot above 0.7).
    /// </summary>
    void SearchBallConnectivityPose(Vector3 from, ConnectivityBallScript cs)
    {
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        Container.transform.SetPositionAndRotation(from, _rotationChanged);

        BoxCollider collider = cs.GetComponent<BoxCollider>();
        var layer = cs.GetMatchLayer();
        if (Physics.BoxCast(cs.transform.TransformPoint(collider.center), collider.size * 0.5f, mouseRay.direction, out RaycastHit hit, cs.transform.rotation, Camera.main.GetComponent<ModelCamera>().Distance * 2, 1 << layer))
        {
            Container.transform.position += mouseRay.direction * hit.distance;
            float value = Vector3.Dot(cs.transform.up, hit.collider.transform.up);
            var other = hit.collider.GetComponent<ConnectivityBallScript>();
            if (cs.IsFit(other) == false) return;
            if (Global.DebugMode)
            {
                Helper.DebugDrawPoint(other.transform.position, Color.green, 5, 1);
            }
            if (value > 0.7f)
            {
                ConnectEval(cs, other);
            }
        }
    }

    /// <summary>
    /// Handle takes a's transform and Attach takes the Container's and becomes Handle's child, so
    /// moving Handle moves the Container's proxy. Handle's up is turned onto b's when they differ
    /// and face the same side, then Handle is parented to b at its origin. The Container copies
    /// Attach's world pose, which is checked or reused, then evaluated; both helpers are unparented
    /// so the next call starts detached.
    /// </summary>
    void ConnectEval(ConnectivityBallScript a, ConnectivityBallScript b)
    {          
        ActiveHideConnection();

        Helper.CopyFrom(Handle.transform, a.transform);
        Handle.GetComponent<ConnectivityBallScript>().Setup(a.Data);
        Handle.layer = 28;
        Helper.CopyFrom(Attach.transform, Container.transform);

        Attach.transform.parent = Handle.transform;
        Attach.transform.localScale = new Vector3(1, 1, 1);
        var value = Vector3.Dot(a.transform.up, b.transform.up);
        // Rotating about the cross product of the two up axes by their angle aligns them with the
        // smallest turn. Example: ups (0,1,0) and (1,0,0) give axis (0,0,-1) and 90 degrees.
        if (Handle.transform.up != b.transform.up && value > 0)
        {
            var an = Vector3.Cross(Handle.transform.up, b.transform.up);
            an.Normalize();
            var angle = Helper.Acos(Vector3.Dot(Handle.transform.up, b.transform.up)) * Mathf.Rad2Deg;
            Handle.transform.Rotate(an, angle, Space.World);
        }

        Handle.transform.parent = b.transform;
        Handle.transform.localScale = new Vector3(1, 1, 1);
        Handle.transform.localPosition = new Vector3(0, 0, 0);

        // score
        bool priorityConstraint = true;
        // A new pose is collision-checked first; only a collision-free pose gets a connection
        // score and saves the comfortable state of the selection's connections. A stored pose
        // restores that state instead, so repeated hits reuse earlier checks.
        if (priorityConstraint == true)
        {
            Helper.CopyFrom(Container.transform, Attach.transform);
            var pose = GetPose(Container.transform.position);
            if (pose == null)
            {
                pose = new Pose(Container.transform.position, Container.transform.rotation);

                pose.CollisionValue = CheckCollision(pose) ? 1 : -1;
                if (pose.CollisionValue == 1)
                {
                    pose.ConnectionValue = CheckConnection(pose);
                    pose.SaveComfortable(_selectedConnection);
                }
                AddPose(pose);
            }
            else
            {
                pose.LoadComfortable(_selectedConnection);
            }
            pose.Eval();
        }


        Attach.transform.parent = null;
        Handle.transform.parent = null;
    }

    /// <summary>
    /// Same sweep as the ball search with hinge connections; a target facing the opposite way (dot
    /// below -0.7) is also scored when this hinge is not oriented.
    /// </summary>
    void SearchHingeConnectivityPose(Vector3 from, ConnectivityHingeScript cs)
    {
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        Container.transform.SetPositionAndRotation(from, _rotationChanged);

        BoxCollider collider = cs.GetComponent<BoxCollider>();
        var layer = cs.GetMatchLayer();
        if (Physics.BoxCast(cs.transform.TransformPoint(collider.center), collider.size * 0.5f, mouseRay.direction, out RaycastHit hit, cs.transform.rotation, Camera.main.GetComponent<ModelCamera>().Distance * 2, 1 << layer))
        {
            Container.transform.position += mouseRay.direction * hit.distance;
            float value = Vector3.Dot(cs.transform.up, hit.collider.transform.up);
            var other = hit.collider.GetComponent<ConnectivityHingeScript>();
            if (cs.IsFit(other, false) == false) return;
            if (Global.DebugMode)
            {
                Helper.DebugDrawPoint(other.transform.position, Color.green, 5, 1);
            }
            if (value > 0.7f)
            {
                ConnectEval(cs, other);
            }
            else if (value < -0.7f && cs.IsOriented == false)
            {
                ConnectEval(cs, other);
            }
        }
    }

    /// <summary>
    /// Same sweep as the ball search with fixed connections; only targets facing the same side are
    /// scored.
    /// </summary>
    void SearchFixedConnectivityPose(Vector3 from, ConnectivityFixedScript cs)
    {
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        Container.transform.SetPositionAndRotation(from, _rotationChanged);

        BoxCollider collider = cs.GetComponent<BoxCollider>();
        var layer = cs.GetMatchLayer();
        if (Physics.BoxCast(cs.transform.TransformPoint(collider.center), collider.size * 0.5f, mouseRay.direction, out RaycastHit hit, cs.transform.rotation, Camera.main.GetComponent<ModelCamera>().Distance * 2, 1 << layer))
        {
            Container.transform.position += mouseRay.direction * hit.distance;
            float value = Vector3.Dot(cs.transform.up, hit.collider.transform.up);
            var other = hit.collider.GetComponent<ConnectivityFixedScript>();
            if (cs.IsFit(other) == false) return;
            if (Global.DebugMode)
            {
                Helper.DebugDrawPoint(other.transform.position, Color.green, 5, 1);
            }
            if (value > 0.7f)
            {
                ConnectEval(cs, other);
            }
        }
    }

    /// <summary>
    /// Same sweep with axle connections; a target is scored whether its up points the same or the
    /// opposite way, provided the dot is above 0.7 in size.
    /// </summary>
    void SearchAxleConnectivityPose(Vector3 from, ConnectivityAxelScript cs)
    {
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        Container.transform.SetPositionAndRotation(from, _rotationChanged);

        BoxCollider collider = cs.GetComponent<BoxCollider>();
        var layer = cs.GetMatchLayer();
        if (Physics.BoxCast(cs.transform.TransformPoint(collider.center), collider.size * 0.5f, mouseRay.direction, out RaycastHit hit, cs.transform.rotation, Camera.main.GetComponent<ModelCamera>().Distance * 2, 1 << layer))
        {
            Container.transform.position += mouseRay.direction * hit.distance;
            float value = Vector3.Dot(cs.transform.up, hit.collider.transform.up);
            var other = hit.collider.GetComponent<ConnectivityAxelScript>();
            if (cs.IsFit(other, false) == false) return;
            if (Global.DebugMode)
            {
                Helper.DebugDrawPoint(other.transform.position, Color.green, 5, 1);
            }
            if (value > 0.7f || value < -0.7f)
            {
                ConnectEval(cs, other);
            }
        }
    }

    /// <summary>
    /// Always adds the grid-snapped ground placement under the mouse as a candidate, using the same
    /// check-or-reuse step as ConnectEval, and flags it as a ground pose before evaluating it.
    /// </summary>
    void EvalGroundPose()
    {
        PlaceOnGround();
        Pose pose = GetPose(Container.transform.position);
        if (pose == null)
        {
            pose = new Pose(Container.transform.position, Container.transform.rotation);
            pose.CollisionValue = CheckCollision(pose) ? 1 : -1;
            if (pose.CollisionValue == 1)
            {
                pose.ConnectionValue = CheckConnection(pose);
                pose.SaveComfortable(_selectedConnection);
            }

            AddPose(pose);
        }
        else
        {
            pose.LoadComfortable(_selectedConnection);
        }
        pose.IsGround = true;
        pose.Eval();
    }

    /// <summary>
    /// Uses only the nearest box-cast hit on the match layer; the Container advances by its
    /// distance and the pair is scored when both fields face the same side.
    /// </summary>
    void SearchFieldConnectivityPose(Vector3 from, ConnectivityFieldScript myConnectivity)
    {
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        Container.transform.SetPositionAndRotation(from, _rotationChanged);

        BoxCollider collider = myConnectivity.GetComponent<BoxCollider>();
        var layer = myConnectivity.GetMatchLayer();
        if (Physics.BoxCast(myConnectivity.transform.TransformPoint(collider.center), collider.size * 0.5f, mouseRay.direction, out RaycastHit hit, myConnectivity.transform.rotation, Camera.main.GetComponent<ModelCamera>().Distance * 2, 1 << layer))
        {
            Container.transform.position += mouseRay.direction * hit.distance;
            float value = Vector3.Dot(myConnectivity.transform.up, hit.collider.transform.up);
            var other = hit.collider.GetComponent<ConnectivityFieldScript>();
            if (Global.DebugMode)
            {
                Helper.DebugDrawPoint(other.Center, Color.green, 5, 1);
            }
            if (value > 0.7f)
            {
                ConnectEval(myConnectivity, other);
            }
        }
    }

    /// <summary>
    /// For fields with holes, casts one ray per open connect point over 0..Width and 0..Height
    /// inclusive, e.g. Width 2 and Height 1 give 3 x 2 = 6 points. Each distinct target field is
    /// stored with its hit distance, and when several points hit one field the last distance wins.
    /// Each target is then scored with the Container moved from the start point by that distance.
    /// </summary>
    void SearchFieldConnectivityPoseByPoints(Vector3 from, ConnectivityFieldScript myConnectivity)
    {
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        Container.transform.SetPositionAndRotation(from, _rotationChanged);

        var layer = myConnectivity.GetMatchLayer();
        for (int x = 0; x <= myConnectivity.Width; x++)
        {
            for (int z = 0; z <= myConnectivity.Height; z++)
            {
                if (myConnectivity.GetOpenState(x, z) == true && myConnectivity.IsConnectPoint(x, z) == true)
                {
                    var pos = myConnectivity.GetPosition(x, z);
                    if (Physics.Raycast(pos, mouseRay.direction, out RaycastHit hit, Camera.main.GetComponent<ModelCamera>().Distance * 2, 1 << layer))
                    {
                        var other = hit.collider.GetComponent<ConnectivityFieldScript>();
                        other.RaycastDistance = hit.distance;
                        _rayCastData.Add(other);
                    }
                }
            }
        }

        foreach (var item in _rayCastData)
        {
            Container.transform.position = from + mouseRay.direction * item.RaycastDistance;

            float value = Vector3.Dot(myConnectivity.transform.up, item.transform.up);
            if (Global.DebugMode)
            {
                Helper.DebugDrawPoint(item.Center, Color.green, 5, 1);
            }
            if (value > 0.7f)
            {
                ConnectEval(myConnectivity, item);
            }
        }

        _rayCastData.Clear();
    }

    /// <summary>
    /// Scores every hit of a box cast widened by 0.08 on each side in x and z, not just the
    /// nearest. The Container is reset before each hit so the advances do not add up.
    /// </summary>
    void SearchFieldConnectivityPoseAllHits(Vector3 from, ConnectivityFieldScript myConnectivity)
    {
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        Container.transform.SetPositionAndRotation(from, _rotationChanged);

        BoxCollider collider = myConnectivity.GetComponent<BoxCollider>();
        var layer = myConnectivity.GetMatchLayer();
        var hitCount = Physics.BoxCastNonAlloc(myConnectivity.transform.TransformPoint(collider.center), collider.size * 0.5f + new Vector3(0.08f, 0, 0.08f), mouseRay.direction, BoxHit, myConnectivity.transform.rotation, Camera.main.GetComponent<ModelCamera>().Distance * 2, 1 << layer);
        if (hitCount == 0) return;

        for (int i = 0; i < hitCount; i++)
        {
            var hitPos = BoxHit[i];
            Container.transform.SetPositionAndRotation(from, _rotationChanged);
            Container.transform.position += mouseRay.direction * hitPos.distance;

            float value = Vector3.Dot(myConnectivity.transform.up, hitPos.collider.transform.up);
            var other = hitPos.collider.GetComponent<ConnectivityFieldScript>();
            if (Global.DebugMode)
            {
                Helper.DebugDrawPoint(other.Center, Color.green, 5, 1);
            }
            if (value > 0.7f)
            {
                ConnectEval(myConnectivity, other);
            }
        }
    }

    /// <summary>
    /// Aligns Handle's up with b's, parents it to b, and snaps its local yaw to a multiple of 90
    /// degrees about the field's center rather than its corner. Four grid corners around Handle are
    /// scored; a corner whose stored pose failed collision or connection gets -1, and a new failing
    /// corner is stored as rejected. Handle moves to the corner that Sort puts last, and only a
    /// non-negative value leads to the Container pose being checked and stored.
    /// </summary>
    void ConnectEval(ConnectivityFieldScript a, ConnectivityFieldScript b)
    {
        ActiveHideConnection();

        Helper.CopyFrom(Handle.transform, a.transform);
        Handle.GetComponent<ConnectivityFieldScript>().Setup(a);
        Handle.layer = 28;
        Helper.CopyFrom(Attach.transform, Container.transform);

        Attach.transform.parent = Handle.transform;
        Attach.transform.localScale = new Vector3(1, 1, 1);

        if (Handle.transform.up != b.transform.up)
        {
            var an = Vector3.Cross(Handle.transform.up, b.transform.up);
            an.Normalize();
            var angle = Helper.Acos(Vector3.Dot(Handle.transform.up, b.transform.up)) * Mathf.Rad2Deg;
            Handle.transform.Rotate(an, angle, Space.World);
        }

        Handle.transform.parent = b.transform;
        Handle.transform.localScale = new Vector3(1, 1, 1);

        Vector3 offset = new Vector3(Handle.GetComponent<ConnectivityFieldScript>().Width * Global.HalfUnitSize, 0, Handle.GetComponent<ConnectivityFieldScript>().Height * Global.HalfUnitSize);
        Handle.transform.Translate(offset, Space.Self);
        // Example: a local yaw of 87 rounds to 90 and 44 rounds to 0; translating by the half-size
        // offset first makes the turn pivot on the field's center.
        Handle.transform.localEulerAngles = new Vector3(0, Mathf.Round(Handle.transform.localEulerAngles.y / 90) * 90, 0);
        Handle.transform.Translate(-offset, Space.Self);

        // score
        var scores = new List<EvaluationNode<Vector3>>();
        // Flooring finds the cell holding Handle, and its four corners are the candidates.
        // Example: with unit u and local x 1.25u, px is 1 and the x candidates are u and 2u.
        int px = Mathf.FloorToInt(Handle.transform.localPosition.x / Global.UnitSize);
        int pz = Mathf.FloorToInt(Handle.transform.localPosition.z / Global.UnitSize);
        scores.Add(new EvaluationNode<Vector3>(new Vector3(px * Global.UnitSize, 0, pz * Global.UnitSize)));
        scores.Add(new EvaluationNode<Vector3>(new Vector3((px + 1) * Global.UnitSize, 0, pz * Global.UnitSize)));
        scores.Add(new EvaluationNode<Vector3>(new Vector3(px * Global.UnitSize, 0, (pz + 1) * Global.UnitSize)));
        scores.Add(new EvaluationNode<Vector3>(new Vector3((px + 1) * Global.UnitSize, 0, (pz + 1) * Global.UnitSize)));

        Vector3 orignPos = new Vector3(Helper.AlignRound(Handle.transform.localPosition.x, Global.UnitSize, 0), 0, Helper.AlignRound(Handle.transform.localPosition.z, Global.UnitSize, 0));
        foreach (var p in scores)
        {
            // Moving Handle carries its child Attach, whose world position is the Container
            // position for this corner.
            Handle.transform.localPosition = p.Site;
            Pose np = GetPose(Attach.transform.position);
            if (np != null)
            {
                p.Value = (np.ConnectionValue < 0 || np.CollisionValue < 0) ? -1 : ConnectivityFieldScript.MoveFitCheck(Handle.GetComponent<ConnectivityFieldScript>(), b);
                np.Eval();
                continue;
            }
            else
            {
                p.Value = ConnectivityFieldScript.MoveFitCheck(Handle.GetComponent<ConnectivityFieldScript>(), b);
                if (p.Value < 0)
                {
                    var np2 = new Pose(Attach.transform.position, Attach.transform.rotation);
                    np2.ConnectionValue = -1;
                    np2.Eval();
                    AddPose(np2);
                    continue;
                }
            }
        }

        scores.Sort();
        Handle.transform.localPosition = scores.Last().Site;

        Handle.transform.localScale = new Vector3(1, 1, 1);

        // score
        bool priorityConstraint = scores.Last().Value >= 0;
        if (priorityConstraint == true)
        {
            Helper.CopyFrom(Container.transform, Attach.transform);
            var pose = GetPose(Container.transform.position);
            if (pose == null)
            {
                pose = new Pose(Container.transform.position, Container.transform.rotation);

                pose.CollisionValue = CheckCollision(pose) ? 1 : -1;
                if (pose.CollisionValue == 1)
                {
                    pose.ConnectionValue = CheckConnection(pose);
                    pose.SaveComfortable(_selectedConnection);
                }
                AddPose(pose);
            }
            else
            {
                pose.LoadComfortable(_selectedConnection);
            }
            pose.Eval();
        }

        Attach.transform.parent = null;
        Handle.transform.parent = null;
    }

    /// <summary>
    /// Turns Handle's up onto b's up, or onto its reverse when they face opposite sides, so an axle
    /// can enter from either end; nothing turns when they are already parallel or antiparallel.
    /// After parenting to b, Handle keeps only its position along b's axis. The pose is scored only
    /// when the span a covers on that axis overlaps b's span from 0 to its length.
    /// </summary>
    void ConnectEval(ConnectivityAxelScript a, ConnectivityAxelScript b)
    {
        ActiveHideConnection();

        Helper.CopyFrom(Handle.transform, a.transform);
        Handle.GetComponent<ConnectivityAxelScript>().Setup(a.Data);
        Handle.layer = 28;
        Helper.CopyFrom(Attach.transform, Container.transform);

        Attach.transform.parent = Handle.transform;
        Attach.transform.localScale = new Vector3(1, 1, 1);

        var value = Vector3.Dot(a.transform.up, b.transform.up);

        if (Handle.transform.up != b.transform.up && Handle.transform.up != -b.transform.up)
        {
            if (value > 0)
            {
                var an = Vector3.Cross(Handle.transform.up, b.transform.up);
                an.Normalize();
                var angle = Helper.Acos(Vector3.Dot(Handle.transform.up, b.transform.up)) * Mathf.Rad2Deg;
                Handle.transform.Rotate(an, angle, Space.World);
            }
            else
            {
                var an = Vector3.Cross(Handle.transform.up, -b.transform.up);
                an.Normalize();
                var angle = Helper.Acos(Vector3.Dot(Handle.transform.up, -b.transform.up)) * Mathf.Rad2Deg;
                Handle.transform.Rotate(an, angle, Space.World);
            }
        }

        Handle.transform.parent = b.transform;
        Handle.transform.localScale = new Vector3(1, 1, 1);

        // Rounds y*12.5 to an integer and scales by 0.08, snapping to multiples of 0.08; e.g. 0.13
        // gives 1.625, rounds to 2, and becomes 0.16.
        Handle.transform.localPosition = new Vector3(0, Mathf.Round(Handle.transform.localPosition.y * 12.5f) * 0.08f, 0);

        float min = Handle.transform.localPosition.y;
        float max = Handle.transform.localPosition.y + a.Data.length;

        if (value < 0)
        {
            max = Handle.transform.localPosition.y;
            min = Handle.transform.localPosition.y - a.Data.length;
        }

        // Overlap test: b length 1 and a length 0.5 at y 0.96 span 0.96 to 1.46, so min 0.96 < 1
        // and it is scored; at y 1.04 it is not.
        if (max > 0 && min < b.Data.length)
        {
            Helper.CopyFrom(Container.transform, Attach.transform);
            var pose = GetPose(Container.transform.position);
            if (pose == null)
            {
                pose = new Pose(Container.transform.position, Container.transform.rotation);

                pose.CollisionValue = CheckCollision(pose) ? 1 : -1;
                if (pose.CollisionValue == 1)
                {
                    pose.ConnectionValue = CheckConnection(pose);
                    pose.SaveComfortable(_selectedConnection);
                }
                AddPose(pose);
            }
            else
            {
                pose.LoadComfortable(_selectedConnection);
            }
            pose.Eval();
        }

        Attach.transform.parent = null;
        Handle.transform.parent = null;
    }

    /// <summary>
    /// Aligns like the axle case, turning onto b's up or its reverse, but Handle is placed exactly
    /// at b's origin and every resulting pose is checked.
    /// </summary>
    void ConnectEval(ConnectivityHingeScript a, ConnectivityHingeScript b)
    {
        ActiveHideConnection();

        Helper.CopyFrom(Handle.transform, a.transform);
        Handle.GetComponent<ConnectivityHingeScript>().Setup(a.Data);
        Handle.layer = 28;
        Helper.CopyFrom(Attach.transform, Container.transform);

        Attach.transform.parent = Handle.transform;
        Attach.transform.localScale = new Vector3(1, 1, 1);

        var value = Vector3.Dot(a.transform.up, b.transform.up);

        if (Handle.transform.up != b.transform.up && Handle.transform.up != -b.transform.up)
        {
            if (value > 0)
            {
                var an = Vector3.Cross(Handle.transform.up, b.transform.up);
                an.Normalize();
                var angle = Helper.Acos(Vector3.Dot(Handle.transform.up, b.transform.up)) * Mathf.Rad2Deg;
                Handle.transform.Rotate(an, angle, Space.World);
            }
            else
            {
                var an = Vector3.Cross(Handle.transform.up, -b.transform.up);
                an.Normalize();
                var angle = Helper.Acos(Vector3.Dot(Handle.transform.up, -b.transform.up)) * Mathf.Rad2Deg;
                Handle.transform.Rotate(an, angle, Space.World);
            }
        }

        Handle.transform.parent = b.transform;
        Handle.transform.localScale = new Vector3(1, 1, 1);

        Handle.transform.localPosition = new Vector3(0, 0, 0);

        // score
        bool priorityConstraint = true;
        if (priorityConstraint == true)
        {
            Helper.CopyFrom(Container.transform, Attach.transform);
            var pose = GetPose(Container.transform.position);
            if (pose == null)
            {
                pose = new Pose(Container.transform.position, Container.transform.rotation);

                pose.CollisionValue = CheckCollision(pose) ? 1 : -1;
                if (pose.CollisionValue == 1)
                {
                    pose.ConnectionValue = CheckConnection(pose);
                    pose.SaveComfortable(_selectedConnection);
                }
                AddPose(pose);
            }
            else
            {
                pose.LoadComfortable(_selectedConnection);
            }
            pose.Eval();
        }


        Attach.transform.parent = null;
        Handle.transform.parent = null;
    }

    /// <summary>
    /// Aligns like the ball case, only when the ups face the same side, and places Handle at b's
    /// origin.
    /// </summary>
    void ConnectEval(ConnectivityFixedScript a, ConnectivityFixedScript b)
    {
        ActiveHideConnection();

        Helper.CopyFrom(Handle.transform, a.transform);
        Handle.GetComponent<ConnectivityFixedScript>().Setup(a.Data);
        Handle.layer = 28;
        Helper.CopyFrom(Attach.transform, Container.transform);

        Attach.transform.parent = Handle.transform;
        Attach.transform.localScale = new Vector3(1, 1, 1);

        var value = Vector3.Dot(a.transform.up, b.transform.up);
        if (Handle.transform.up != b.transform.up && value > 0)
        {
            var an = Vector3.Cross(Handle.transform.up, b.transform.up);
            an.Normalize();
            var angle = Helper.Acos(Vector3.Dot(Handle.transform.up, b.transform.up)) * Mathf.Rad2Deg;
            Handle.transform.Rotate(an, angle, Space.World);
        }

        Handle.transform.parent = b.transform;
        Handle.transform.localScale = new Vector3(1, 1, 1);

        Handle.transform.localPosition = new Vector3(0, 0, 0);

        // score
        bool priorityConstraint = true;
        if (priorityConstraint == true)
        {
            Helper.CopyFrom(Container.transform, Attach.transform);
            var pose = GetPose(Container.transform.position);
            if (pose == null)
            {
                pose = new Pose(Container.transform.position, Container.transform.rotation);

                pose.CollisionValue = CheckCollision(pose) ? 1 : -1;
                if (pose.CollisionValue == 1)
                {
                    pose.ConnectionValue = CheckConnection(pose);
                    pose.SaveComfortable(_selectedConnection);
                }
                AddPose(pose);
            }
            else
            {
                pose.LoadComfortable(_selectedConnection);
            }
            pose.Eval();
        }


        Attach.transform.parent = null;
        Handle.transform.parent = null;
    }

    /// <summary>
    /// Snaps x and z to the FullUnitSize grid through Helper.AlignRound, passing UnitSize minus the
    /// dragging block's offset from the Container, so the snap depends on where that block sits; y
    /// is kept as given.
    /// </summary>
    void AlignGridRound(Vector3 pos)
    {
        Vector3 offset = DraggingBlock.transform.position - Container.transform.position;
        pos.x = Helper.AlignRound(pos.x, Global.FullUnitSize, Global.UnitSize - offset.x);
        pos.z = Helper.AlignRound(pos.z, Global.FullUnitSize, Global.UnitSize - offset.z);
        Container.transform.position = pos;
    }

    void AlignGrid(Vector3 pos, int index)
    {
        Vector3 offset = DraggingBlock.transform.position - Container.transform.position;
        if (index == 0)
        {
            pos.x = Helper.AlignFloor(pos.x, Global.FullUnitSize, Global.UnitSize - offset.x);
            pos.z = Helper.AlignFloor(pos.z, Global.FullUnitSize, Global.UnitSize - offset.z);
        }
        if (index == 1)
        {
            pos.x = Helper.AlignFloor(pos.x, Global.FullUnitSize, Global.UnitSize - offset.x) + Global.FullUnitSize;
            pos.z = Helper.AlignFloor(pos.z, Global.FullUnitSize, Global.UnitSize - offset.z);
        }
        if (index == 2)
        {
            pos.x = Helper.AlignFloor(pos.x, Global.FullUnitSize, Global.UnitSize - offset.x);
            pos.z = Helper.AlignFloor(pos.z, Global.FullUnitSize, Global.UnitSize - offset.z) + Global.FullUnitSize;
        }
        if (index == 3)
        {
            pos.x = Helper.AlignFloor(pos.x, Global.FullUnitSize, Global.UnitSize - offset.x) + Global.FullUnitSize;
            pos.z = Helper.AlignFloor(pos.z, Global.FullUnitSize, Global.UnitSize - offset.z) + Global.FullUnitSize;
        }
        Container.transform.position = pos;
    }

    void ProcessRotate()
    {
        // Each arrow key pressed this frame applies one rotation step.
        KeyCode[] keys = new KeyCode[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow };
        foreach (var key in keys)
        {
            if (Input.GetKeyDown(key))
            {
                ProcessRotate(key);
            }
        }
    }

    /// <summary>
    /// Left and Right turn the Container 90 degrees about world up. Up and Down tilt it 90 degrees
    /// about a horizontal axis across the view, found by flattening the camera forward onto its
    /// larger world axis, x or z. Example: forward (0.3,-0.5,0.8) flattens to (0,0,1), and up cross
    /// that is (1,0,0). The result becomes the search rotation, and stored candidates are dropped
    /// because they were built for the old rotation.
    /// </summary>
    public void ProcessRotate(KeyCode key)
    {
        var container = GetMachine<Creator>().Container;
		if (key == KeyCode.LeftArrow)
        {
            container.transform.Rotate(0, 90, 0, Space.World);
        }

        if (key == KeyCode.RightArrow)
        {
            container.transform.Rotate(0, -90, 0, Space.World);
        }
        Vector3 axis = Camera.main.transform.forward;
        axis.y = 0;
        if (Mathf.Abs(axis.x) > Math.Abs(axis.z))
        {
            axis.z = 0;
        }
        else
        {
            axis.x = 0;
        }
        axis.Normalize();
        Vector3 axisView = Vector3.Cross(Vector3.up, axis);

        if (key == KeyCode.UpArrow)
        {
            container.transform.Rotate(axisView, 90, Space.World);
        }

        if (key == KeyCode.DownArrow)
        {
            container.transform.Rotate(axisView, -90, Space.World);
        }

        // Container is the same object as the local container, so this reads the rotation just
        // applied.
        _rotationChanged = Container.transform.rotation;
        _cadidatePoses.Clear();
        PlaceSelectBlocks();
    }
}
