// Connections: snapping by studs, axle, hinge and ball; arrow-key turns; overlap refusal; connected selection;
// the hinge tool (typed angle and dragging the controller); the physics simulation; the rules beneath them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Facts that drive a Harness through scripted commands (ui, click, mouse, drag, key, frames) or
/// place blocks directly with Put, then check the dump lines, the connection points and the block
/// graph.
/// </summary>
public class ConnectionTests
{
    /// <summary>
    /// Converts a world point to the "x y" screen text that harness commands take. InvariantCulture
    /// keeps a decimal point whatever the machine's locale, so the command text always has the same
    /// form; Camera.main must exist, so call this only while a Harness is live.
    /// </summary>
    static string S(Vector3 world)
    {
        Vector3 s = Camera.main.WorldToScreenPoint(world);
        return s.x.ToString(CultureInfo.InvariantCulture) + " " + s.y.ToString(CultureInfo.InvariantCulture);
    }

    // the i-th block (in creation order) and its dump line
    static BlockInstance B(Harness h, int i) => h.Creator.Blocks.Values.OrderBy(b => b.InstanceID).ElementAt(i);
    /// <summary>
    /// Returns the dump's "state " line, such as "state MoveState"; First throws when there is
    /// none, which fails the test.
    /// </summary>
    static string State(Harness h) => h.Dump().First(l => l.StartsWith("state "));
    /// <summary>
    /// Returns the i-th "block " dump line; the tests pair Line(h, i) with B(h, i) by using the
    /// same index.
    /// </summary>
    static string Line(Harness h, int i) => h.Dump().Where(l => l.StartsWith("block ")).ElementAt(i);

    /// <summary>
    /// Creates the part with "21" as its second argument and moves it before calling Load, so Load
    /// runs with the block already at its final place.
    /// </summary>
    static BlockInstance Put(string part, float x, float y, float z)
    {
        BlockInstance b = BlockInstanceManager.Create(part, "21");
        b.transform.position = new Vector3(x, y, z);
        b.Load();
        return b;
    }

    /// <summary>
    /// Takes the first connection point of type T that passes pick, or the first of that type when
    /// pick is null; First throws if nothing matches, so a missing point fails the test at once.
    /// </summary>
    static T Conn<T>(BlockInstance b, Func<T, bool> pick = null) where T : ConnectivityScript
        => b.Connections.OfType<T>().First(c => pick == null || pick(c));

    /// <summary>
    /// Fills a fresh list through a's GetConnectBlock and reports whether b is in it.
    /// </summary>
    static bool Connected(BlockInstance a, BlockInstance b)
    {
        var list = new List<BlockInstance>();
        a.GetConnectBlock(list);
        return list.Contains(b);
    }

    // 3937 hinge base at (0.4,0,-0.4) with the 3938 hinge plate on its hinge, lying flat on top
    static Harness Hinged()
    {
        // The harness goes back undisposed; each caller owns it through using. The assert fixes
        // the plate's flat starting pose, which the hinge tests below turn from.
        var h = new Harness();
        h.Run("ui 3937", "click 1080 515", "ui 3938", "mouse 1080 530", "mouse 1086 535.5", "click 1086 535.5");
        Assert.Contains(" 3938 21 pos=(0.40,0.96,-0.40) rot=(0.00,0.00,0.00) ", Line(h, 1));
        return h;
    }

    [Fact]
    public void TwoByTwoDraggedOverTwoByFourSnapsOntoItsStudsAndTheMoveUndoes()
    {
        using var h = new Harness();
        h.Run("ui 3001", "click 1080 515", "ui 3003", "click 1300 515", "drag 1300 515 1080 530");
        // The drag leaves the brick in MoveState until the click drops it.
        Assert.Equal("state MoveState", State(h));
        h.Run("click 1080 530");
        Assert.Contains(" 3003 21 pos=(-0.40,0.96,-1.20) ", Line(h, 1));
        BlockInstance low = B(h, 0), top = B(h, 1);
        // A result of 4 means that four studs are engaged between the upper brick's female field
        // and the lower brick's male field.
        Assert.Equal(4, ConnectivityFieldScript.FitCheck(Conn<ConnectivityFieldScript>(top, f => !f.IsMale), Conn<ConnectivityFieldScript>(low, f => f.IsMale)));
        // Ctrl+Z undoes only the move: the brick goes back to where the click at 1300 515 put it,
        // and the two bricks are no longer connected.
        h.Run("key Z ctrl");
        Assert.Contains(" 3003 21 pos=(6.80,0.00,-7.60) ", Line(h, 1));
        Assert.False(Connected(low, top));
    }

    [Fact]
    public void ABrickMovedAlongTheStudsItSitsOnIsFreedAndSnapsAgain()
    {
        using var h = new Harness();
        h.Run("ui 3001", "click 1080 515", "ui 3003", "click 1080 530");
        Assert.Contains(" 3003 21 pos=(-0.40,0.96,-0.40) ", Line(h, 1));
        // Both points lie on top of the upper brick, 0.8 apart along z. The expected z therefore
        // moves from -0.40 to -1.20, one 0.8 step, and the brick stays connected.
        string from = S(new Vector3(0, 1.92f, 0)), to = S(new Vector3(0, 1.92f, -0.8f));
        h.Run("drag " + from + " " + to, "click " + to);
        Assert.Contains(" 3003 21 pos=(-0.40,0.96,-1.20) ", Line(h, 1));
        Assert.True(Connected(B(h, 0), B(h, 1)));
    }

    [Fact]
    public void ArrowKeysTurnTheDraggedBricksByNinetyDegrees()
    {
        using var h = new Harness();
        // LeftArrow while hovering, before the first click, turns the new brick 90 degrees about
        // y. After the drag, RightArrow and UpArrow, it ends at 270 about z.
        h.Run("ui 3001", "mouse 1080 515", "key LeftArrow", "click 1080 515");
        Assert.Contains(" rot=(0.00,90.00,0.00) ", Line(h, 0));
        h.Run("drag 1080 515 1200 515", "key RightArrow", "key UpArrow", "click 1200 515");
        Assert.Contains(" rot=(0.00,0.00,270.00) ", Line(h, 0));
    }

    [Fact]
    public void AxleIntoHoleHingePairAndBallIntoSocketConnect()
    {
        using var h = new Harness();
        h.Run("ui 3700", "click 1080 515", "ui 3937", "click 1300 515", "ui 14417", "click 900 515");
        BlockInstance brick = B(h, 0), hinge = B(h, 1), ball = B(h, 2);
        Vector3 hole = Conn<ConnectivityAxelScript>(brick).transform.position;
        // The pointer stops one unit to the left before moving onto the target, so the part is
        // carried in over the point before the click. The pin and socket points below use offsets
        // from the connection points in the same way.
        h.Run("ui 3705", "mouse " + S(hole + Vector3.left), "mouse " + S(hole), "click " + S(hole));
        Vector3 pin = Conn<ConnectivityHingeScript>(hinge).transform.position + new Vector3(-0.4f, 0, 0);
        h.Run("ui 3938", "mouse " + S(pin + Vector3.left), "mouse " + S(pin), "click " + S(pin));
        Vector3 socket = Conn<ConnectivityBallScript>(ball).transform.position + new Vector3(0, -0.16f, 1.1f);
        h.Run("ui 14418", "mouse " + S(socket + Vector3.left), "mouse " + S(socket), "click " + S(socket));
        BlockInstance axle = B(h, 3), plate = B(h, 4), cup = B(h, 5);
        Assert.True(Connected(axle, brick) && Connected(plate, hinge) && Connected(cup, ball));
        // A near-zero cross product with Vector3.right, to 2 decimals, puts the axle's point on
        // the x line through the hole.
        Assert.Equal(0, Vector3.Cross(Conn<ConnectivityAxelScript>(axle).transform.position - hole, Vector3.right).magnitude, 2);
        // the hole is filled; the axle still has free length, so it stays open for more holes
        Assert.False(Conn<ConnectivityAxelScript>(brick).IsOpen);
        Assert.True(Conn<ConnectivityAxelScript>(axle).IsOpen);
        Assert.False(Conn<ConnectivityHingeScript>(plate).IsOpen || Conn<ConnectivityBallScript>(cup).IsOpen);
        // the layer setter's twin parks a ball on layer 30 and brings it back to its side's layer
        var side = Conn<ConnectivityBallScript>(ball);
        int sideLayer = side.gameObject.layer;
        // With true the ball moves to layer 30; the call without an argument restores the layer it
        // had before.
        side.SetLayerCopy(true);
        Assert.Equal(30, side.gameObject.layer);
        side.SetLayerCopy();
        Assert.Equal(sideLayer, side.gameObject.layer);
    }

    [Fact]
    public void ABrickThatWouldOverlapAnotherIsRefused()
    {
        using var h = new Harness();
        // The second brick, turned by UpArrow, is clicked almost on the first. It is refused, so
        // the state stays MoveState and the brick stays visible and selected.
        h.Run("ui 3001", "click 1080 515", "ui 3001", "key UpArrow", "mouse 1080 512", "click 1080 512");
        Assert.Equal("state MoveState", State(h));
        Assert.Contains(" visible=true selected=true", Line(h, 1));
        // the same brick on free ground is taken
        h.Run("click 1300 515");
        Assert.Equal("state SelectState", State(h));
        Assert.Contains(" rot=(0.00,0.00,270.00) ", Line(h, 1));
    }

    [Fact]
    public void ABrickBeingPlacedDoesNotSnapToItsOwnConnectionPoints()
    {
        // the pointer on a far 2x2 where no stud fits: the new plate stays at the pointer, by the brick it would
        // overlap, and is refused; its own tubes do not carry it off to the camera
        using var h = new Harness();
        // Two frames run before the click, so the placement has updated. The position check
        // carries Line(h, 1) as its failure message.
        h.Run("ui 3003", "click 1400 700", "ui 3023", "mouse 1400 700", "frames 2", "click 1400 700");
        Assert.Equal("state MoveState", State(h));
        Assert.True((B(h, 1).transform.position - B(h, 0).transform.position).magnitude < 2, Line(h, 1));
    }

    [Fact]
    public void ConnectedSelectionPicksTheWholeConnectedGroup()
    {
        using var h = new Harness();
        // The first two bricks are stacked and the third stands alone. Only the stacked pair is
        // expected in the selection.
        h.Run("ui 3001", "click 1080 515", "ui 3003", "click 1080 530", "ui 3003", "click 1300 515",
            "ui SelectionMenuButton", "ui ConnectedSelectionTool on", "click 1300 600", "click 1080 510");
        Assert.Equal(new[] { B(h, 0), B(h, 1) }, h.Creator.SelectedBlocks.Values.OrderBy(b => b.InstanceID));
    }

    [Fact]
    public void HingeToolTurnsThePlateByATypedAngleRefusesACollisionAndUndoes()
    {
        using var h = Hinged();
        // The click picks the plate; the next clicks on the controller arrow. Typing 90 leaves the
        // plate unmoved, as the assert shows.
        h.Run("ui HingeTool on", "click 1086 541.5");
        HingeController hc = Object.FindObjectOfType<HingeController>();
        h.Run("click " + S(hc.Arrow.Arrow.transform.position), "ui HingeInput 90");
        Assert.Contains(" pos=(0.40,0.96,-0.40) rot=(0.00,0.00,0.00) ", Line(h, 1));
        // -90 turns the plate to 270 about z and shifts it to (0.80,1.36,-0.40). Ctrl+Z restores
        // it while the base stays where it was.
        h.Run("ui HingeInput -90");
        Assert.Contains(" pos=(0.80,1.36,-0.40) rot=(0.00,0.00,270.00) ", Line(h, 1));
        h.Run("key Z ctrl");
        Assert.Contains(" pos=(0.40,0.96,-0.40) rot=(0.00,0.00,0.00) ", Line(h, 1));
        Assert.Contains(" pos=(0.40,0.00,-0.40) rot=(0.00,0.00,0.00) ", Line(h, 0));
    }

    [Fact]
    public void HingeControllerArrowsLightUpAndTheRingTurnsThePlateByDragging()
    {
        using var h = Hinged();
        h.Run("ui HingeTool on", "click 1086 541.5");
        HingeController hc = Object.FindObjectOfType<HingeController>();
        GameObject arrow = hc.Arrow.Arrow;
        h.Run("mouse " + S(arrow.transform.position));
        // The arrow's material is Yellow while the pointer is over it and Blue once the pointer
        // moves away.
        Assert.Equal("Yellow", arrow.GetComponent<MeshRenderer>().sharedMaterial.name);
        h.Run("mouse 900 900");
        Assert.Equal("Blue", arrow.GetComponent<MeshRenderer>().sharedMaterial.name);
        Transform plate = B(h, 1).transform;
        // pressing the arrow opens the ring and drags it at once: a quarter turn outwards
        h.Run("drag " + S(arrow.transform.position) + " " + S(new Vector3(0.8f, -0.24f, 0)));
        Assert.Equal(270, plate.eulerAngles.z, 0);
        // then the ring itself, a quarter turn back, starting from where the last drag ended
        h.Run("drag " + S(new Vector3(2.4f, 0.96f, 0)) + " " + S(new Vector3(0.8f, 2.56f, 0)));
        // (z + 180) % 360 - 180 maps angles just either side of zero onto zero: 359.9 gives 179.9
        // - 180 = -0.1 and 0.1 gives 0.1, so both pass at precision 0.
        Assert.Equal(0, (plate.eulerAngles.z + 180) % 360 - 180, 0);
        // Undo reverses only the last drag, back to 270.
        h.Run("key Z ctrl");
        Assert.Equal(270, plate.eulerAngles.z, 0);
    }

    [Fact]
    public void SimulationCopiesEachBrickWithABodyAndJointsAndEscRestoresTheModel()
    {
        using var h = Hinged();
        h.Run("ui 3001", "click 900 515");
        // The 3003 is clicked 0.48 above the centre of the new 3001's AABB. This gives a model
        // with one stud joint and one hinge joint, and it is saved before the simulation starts.
        h.Run("ui 3003", "click " + S(B(h, 2).AABB.center + new Vector3(0, 0.48f, 0)));
        var before = h.Dump().Where(l => l.StartsWith("block ")).ToList();
        h.Run("key Slash ctrl");
        Assert.Equal("state SimulateState", State(h));
        // Four rigid bodies, with their masses sorted, while the source blocks are inactive. The
        // joints show one FixedJoint with break force 1200 and one HingeJoint with 500.
        Assert.Equal(new[] { 0.4f, 0.6f, 1.2f, 2.3f }, Object.FindObjectsOfType<Rigidbody>().Select(r => r.mass).OrderBy(m => m));
        Assert.All(h.Creator.Blocks.Values, b => Assert.False(b.gameObject.activeSelf));
        Assert.Equal(1200, Assert.Single(Object.FindObjectsOfType<FixedJoint>()).breakForce);
        Assert.Equal(500, Assert.Single(Object.FindObjectsOfType<HingeJoint>()).breakForce);
        // The left button is held over a copy through two frames before Escape, so Escape happens
        // mid-drag. Afterwards no rigid body remains and the block lines match the saved ones.
        h.Run("mouse 1080 515", "press left", "frames 2", "key Escape", "frames 1", "release left");
        Assert.Empty(Object.FindObjectsOfType<Rigidbody>());
        // Esc while a copy was being dragged: the drag handle is taken off it, not destroyed with it
        Assert.True(h.Creator.Handler != null && h.Creator.Handler.transform.parent == null && !h.Creator.Handler.activeSelf);
        Assert.Equal(before, h.Dump().Where(l => l.StartsWith("block ")));
        Assert.Equal("state SelectState", State(h));
    }

    [Fact]
    public void StudFieldsCountEngagedStudsAndRefuseAStudOnAClosedPoint()
    {
        using var h = new Harness();
        // The blocks are placed directly, without the UI, so the checks call the field methods on
        // exact positions.
        BlockInstance low = Put("3001", 0, 0, 0), top = Put("3003", 0, 0.96f, 0);
        ConnectivityFieldScript studs = Conn<ConnectivityFieldScript>(low, f => f.IsMale), tubes = Conn<ConnectivityFieldScript>(top, f => !f.IsMale);
        Assert.Equal(4, ConnectivityFieldScript.FitCheck(tubes, studs));
        top.transform.position = new Vector3(0.8f, 0.96f, 2.4f);
        // Moved so that only one stud can still engage, RotateFitCheck returns 1 and reports the
        // upper brick's own position as the pivot.
        Assert.Equal(1, ConnectivityFieldScript.RotateFitCheck(tubes, studs, out Vector3 pivot));
        Assert.Equal(new Vector3(0.8f, 0.96f, 2.4f), pivot, new V3());
        top.transform.position = new Vector3(0.4f, 0.96f, 0);
        // A half-stud shift of 0.4 makes MoveFitCheck return -1, and flipping the brick over makes
        // FitCheck return 0.
        Assert.Equal(-1, ConnectivityFieldScript.MoveFitCheck(tubes, studs));
        top.transform.rotation = Quaternion.Euler(180, 0, 0);
        Assert.Equal(0, ConnectivityFieldScript.FitCheck(tubes, studs));
    }

    [Fact]
    public void PointsFitOnlyTheirOwnCounterpart()
    {
        using var h = new Harness();
        // These local functions build bare connection points with the given type. Hinge 0 fits 1,
        // but 1 does not fit 2 and 0 does not fit 0.
        ConnectivityHingeScript Hinge(int t) => Make<ConnectivityHingeScript>(s => s.Setup(new LEGOPrimitiveConnectivityHinge { type = t }));
        ConnectivityFixedScript Fixed(int t) => Make<ConnectivityFixedScript>(s => s.Setup(new LEGOPrimitiveConnectivityFixed { type = t }));
        ConnectivityAxelScript Axle(int t) => Make<ConnectivityAxelScript>(s => s.Setup(new LEGOPrimitiveConnectivityAxel { type = t, length = 0.8f }));
        ConnectivityBallScript Ball(int t) => Make<ConnectivityBallScript>(s => s.Setup(new LEGOPrimitiveConnectivityBall { type = t }));
        Assert.True(Hinge(0).IsFit(Hinge(1), false));
        Assert.False(Hinge(1).IsFit(Hinge(2), false) || Hinge(0).IsFit(Hinge(0), false));
        ConnectivityHingeScript taken = Hinge(1);
        // A closed hinge is refused unless IsFit's second argument is true.
        taken.IsOpen = false;
        Assert.False(Hinge(0).IsFit(taken, false));
        Assert.True(Hinge(0).IsFit(taken, true));
        Assert.True(Fixed(0).IsFit(Fixed(1)) && !Fixed(1).IsFit(Fixed(2)));
        Assert.True(Axle(2).IsFit(Axle(1)) && !Axle(1).IsFit(Axle(3)));
        Assert.True(Ball(1).IsFit(Ball(0)) && Ball(0).IsFit(Ball(1)) && !Ball(3).IsFit(Ball(0)));
        // A type 1 ball matches layer 27, and a hinge's match layer is the same as another hinge's
        // layer.
        Assert.Equal(27, Ball(1).GetMatchLayer());
        Assert.Equal(Hinge(0).gameObject.layer, Hinge(1).GetMatchLayer());
    }

    static T Make<T>(Action<T> setup) where T : ConnectivityScript
    {
        // Creates a new GameObject named after the type, then runs setup on the added component
        // before it is returned.
        T s = new GameObject(typeof(T).Name).AddComponent<T>();
        setup(s);
        return s;
    }

    [Fact]
    public void CollisionRefusesOverlapGroundAndStudClashesButNotAnAxleInItsHole()
    {
        using var h = new Harness();
        BlockInstance low = Put("3001", 0, 0, 0), top = Put("3003", 0, 0.96f, 0);
        // As the asserts show, true means the place is accepted: the exact stack passes both
        // checks, and the half-stud offset passes CheckCollision but fails the rotating-stud
        // check.
        Assert.True(top.CheckCollision() && top.CheckRotatingStudCollision());
        top.transform.position = new Vector3(0.4f, 0.96f, 0);
        Assert.True(top.CheckCollision());
        Assert.False(top.CheckRotatingStudCollision());
        // Sinking to y 0.5 into the lower brick fails, and so does a spot far off but below ground
        // at y -0.1.
        top.transform.position = new Vector3(0, 0.5f, 0);
        Assert.False(top.CheckCollision());
        top.transform.position = new Vector3(6, -0.1f, 6);
        Assert.False(top.CheckCollision());
        Put("3700", 4, 0, 0);
        BlockInstance axle = Put("3705", 2.8f, 0.34f, 0.4f);
        // The axle passes at z 0.4 and fails at z 0.8.
        Assert.True(axle.CheckCollision());
        axle.transform.position = new Vector3(2.8f, 0.34f, 0.8f);
        Assert.False(axle.CheckCollision());
    }

    [Fact]
    public void BlockGraphOffersHingeAndSingleStudJointsButNotFullStudOrFixedOnes()
    {
        using var h = Hinged();
        var graph = new BlockGraph();
        BlockInstance plate = B(h, 1);
        // Built from the plate, the graph offers one line, the hinge, and turning it moves only
        // the plate.
        graph.BuildBlockGraph(plate);
        BlockGraphLine line = Assert.Single(graph.GetRotateLineSet());
        var moving = new List<BlockInstance>();
        graph.GetRotateBlockSet(line, moving);
        Assert.Equal(new[] { plate }, moving);
        BlockInstance low = Put("3001", 10, 0, 0), top = Put("3003", 10, 0.96f, 0);
        // A 2x2 sitting fully on the studs gives no line; moved to one corner stud, it gives one
        // line at that stud.
        graph.BuildBlockGraph(top);
        Assert.Empty(graph.GetRotateLineSet());
        top.transform.position = new Vector3(10.8f, 0.96f, 2.4f);
        graph.BuildBlockGraph(top);
        Assert.Equal(new Vector3(10.8f, 0.96f, 2.4f), Assert.Single(graph.GetRotateLineSet()).Position, new V3());
        // The 30000 and 30001 blocks connect but offer no line to turn about.
        BlockInstance pin = Put("30000", 20, 0, 0), hole = Put("30001", 20, 0, 1.8f);
        graph.BuildBlockGraph(hole);
        Assert.True(Connected(hole, pin));
        Assert.Empty(graph.GetRotateLineSet());
    }

    // the duplicates beside the hinge tool's working methods, called directly: they read the text and the
    // controllers as their twins do (InputAngle, LimitValue, ShowArrow, OnRotate)
    [Fact]
    public void HingeToolDuplicatesReadTheTextAndTheControllersAsTheirTwins()
    {
        using var h = Hinged();
        h.Run("ui HingeTool on", "click 1086 541.5");
        HingeTool tool = HingeTool.Instance;
        h.Run("click " + S(Object.FindObjectOfType<HingeController>().Arrow.Arrow.transform.position));
        var input = tool.InputUI.GetComponent<UnityEngine.UI.InputField>();
        // InputAngleCopy leaves both "4." and "x" as typed.
        foreach (string typed in new[] { "4.", "x" })
        {
            input.text = typed;
            tool.InputAngleCopy();
            Assert.Equal(typed, input.text);
        }
        // LimitValueCopy cuts to two decimals: "12.345" becomes "12.34", while "4." stays.
        foreach (var (typed, limited) in new[] { ("4.", "4."), ("12.345", "12.34") })
        {
            input.text = typed;
            tool.LimitValueCopy();
            Assert.Equal(limited, input.text);
        }
        // The call turns the plate to the same pose as typing -90 in the tool.
        h.Creator.CurrentState<RotateState>().OnRotateCopy(-90, 0);
        Assert.Contains(" pos=(0.80,1.36,-0.40) rot=(0.00,0.00,270.00) ", Line(h, 1));
        // One frame after this call three controllers exist. ShowArrow's rotations are recorded
        // and reset to identity, and ShowArrowCopy must bring each back to within 1 degree.
        Command.ShowRotationHandle(Vector3.zero, Vector3.up, 0, Vector3.forward, 0, Vector3.right, 0);
        h.Run("frames 1");
        var controllers = Object.FindObjectsOfType<HingeController>().Select(c => c.transform).ToList();
        Assert.Equal(3, controllers.Count);
        tool.ShowArrow();
        var shown = controllers.Select(c => c.rotation).ToList();
        controllers.ForEach(c => c.rotation = Quaternion.identity);
        tool.ShowArrowCopy();
        Assert.All(controllers.Zip(shown), p => Assert.Equal(0, Quaternion.Angle(p.First.rotation, p.Second), 1));
    }

    sealed class V3 : IEqualityComparer<Vector3>
    {
        /// <summary>
        /// Vectors within 0.01 count as equal. The constant hash keeps any two such vectors in the
        /// same bucket, so the hash never disagrees with this tolerance.
        /// </summary>
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 0.01f;
        public int GetHashCode(Vector3 v) => 0;
    }

    [Fact]
    public void TheGraphsSpareMethodsAnswerAsTheirTwins()
    {
        using var h = Hinged();
        BlockInstance hinge = B(h, 0), plate = B(h, 1);
        var g = new BlockGraph();
        // Built from the plate, the graph has two nodes, the plate and its hinge base.
        g.BuildBlockGraphCopy(plate);
        Assert.Equal(2, g.Nodes.Count);
        // Runs on a task with a 10-second wait, so a hang fails the fact instead of stalling the
        // run.
        var spare = System.Threading.Tasks.Task.Run(g.GetRotateLineSetCopy);
        Assert.True(spare.Wait(10000));
        Assert.Equal(g.GetRotateLineSet(), spare.Result);
        var walk = new List<BlockInstance>();
        // The graph state is reset before the walk, and the walk visits the plate and then the
        // hinge base.
        g.ResetGraphState();
        g.WalkCopy(plate, walk);
        Assert.Equal(new[] { plate, hinge }, walk);
        BlockGraphNode node = g.Nodes[plate];
        BlockGraphLine edge = node.Lines[0];
        // Adding an edge that is already there, or its inverse, returns false.
        Assert.False(node.AddConnectionCopy(edge) || node.AddConnectionCopy(edge.CreateInverseLine()));
        Assert.False(node.HaveEdgeCopy(edge.TargetNode, edge.TargetNode));
        // one block of each joint kind: the spare expander finds the edges the real one finds
        string Edges(BlockInstance b, bool twin)
        {
            // Puts a fresh node for b into the graph and expands it: with ExpandNode when twin is
            // true and with ExpandNodeCopy when it is false. It then writes out each line's target
            // name, Rotatable flag and Position.
            var n = g.Nodes[b] = new BlockGraphNode(b);
            if (twin) g.ExpandNode(n, new Queue<BlockGraphNode>()); else g.ExpandNodeCopy(n, new Queue<BlockGraphNode>());
            return string.Join(";", n.Lines.Select(l => l.TargetBlock.name + " " + l.Rotatable + " " + l.Position));
        }
        // These blocks are the partners that the blocks checked below connect to.
        Put("3001", 10, 0, 0); Put("3001", 10, 0, 6); Put("30000", 20, 0, 0); Put("3700", 4, 0, 0); Put("14417", 30, 0, 0);
        foreach (var b in new[] { plate, Put("3003", 10, 0.96f, 0), Put("3003", 10.8f, 0.96f, 8.4f), Put("30001", 20, 0, 1.8f),
            Put("3705", 2.8f, 0.34f, 0.4f), Put("14418", 30, 0, 2.2f) })
        {
            string twin = Edges(b, true);
            // A non-empty result makes the comparison that follows meaningful, since two empty
            // results would match trivially.
            Assert.NotEqual("", twin);
            Assert.Equal(twin, Edges(b, false));
        }
    }
}
