/*
 * Implements the hinge rotation tool. A mouse release on a hovered block builds a BlockGraph from
 * it and collects its rotate lines. Clicking the same block again cycles through those lines, and
 * each pick fills SelectRotate with the blocks that turn about the chosen line, selects them and
 * shows a rotation handle. OnRotate then takes angles from the handle: it parents the selection to
 * a pivot object, turns the pivot by the change since the last angle, reverts the turn if a
 * collision check fails, and returns the angle actually applied. OnAfterRotate commits the pending
 * MoveBlockAction for undo.
 */
using System.Collections.Generic;
using ByTheTale.StateMachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;
using System.Linq;

public class RotateState : State
{
    public RotateState() { }
    /// <summary>
    /// Rebuilt from the clicked block on each new pick; it supplies both the rotate lines and the
    /// block set for a chosen line.
    /// </summary>
    BlockGraph BlockGraph = new BlockGraph();
    List<BlockGraphLine> RotateLines = new List<BlockGraphLine>();
    /// <summary>
    /// The block whose graph is loaded. While it is null no line has been chosen, and OnRotate
    /// returns its input unchanged.
    /// </summary>
    BlockInstance LastHoverBlock;
    int RotateGraphIndex = 0;
    /// <summary>
    /// Blocks that move together about the chosen line; refilled on each pick and reparented under
    /// RotateHandle during a turn.
    /// </summary>
    List<BlockInstance> SelectRotate = new List<BlockInstance>();
    /// <summary>
    /// Open undo record for one drag: created on the first OnRotate call, then pushed and cleared
    /// by OnAfterRotate.
    /// </summary>
    MoveBlockAction Action;
    /// <summary>
    /// Pivot object created together with the state. Each turn sets its position and up axis, so a
    /// local Y rotation turns the selection about the chosen axis.
    /// </summary>
    GameObject RotateHandle = new GameObject("RotationHandle");

    public Creator Creator { get { return GetMachine<Creator>(); } }

    /// <summary>
    /// Resets the line pick and the selection, so the first click after entering always rebuilds
    /// the graph.
    /// </summary>
    public override void Enter()
    {
        base.Enter();
        BlockUI.Instance.ToolBtnIsOn(UIHotKey.HotKeyID.HingeTool, true);
        LastHoverBlock = null;
        RotateGraphIndex = 0;
        RotateLines.Clear();
        Creator.ClearSelect();
    }

    /// <summary>
    /// Also restores the default cursor and removes the hinge controller.
    /// </summary>
    public override void Exit()
    {
        base.Exit();
        Global.SetCursor(null, new Vector2(1, 1), false);
        LastHoverBlock = null;
        RotateGraphIndex = 0;
        RotateLines.Clear();
        Creator.ClearSelect();
        HingeTool.Instance.DestoryHingeController();
    }

    /// <summary>
    /// Set by OnRotate so that, after a rotation, the next click on the same block rebuilds the
    /// graph instead of advancing to the next line.
    /// </summary>
    private bool forRotate = false;
    /// <summary>
    /// Axis used by the previous OnRotate call: -1 for the line's own hinge axis, 0 to 2 for the
    /// local up, forward and right axes.
    /// </summary>
    private int lastRotateType = 0;
    /// <summary>
    /// Angle last applied about a local axis; it is the base for the next delta when the same axis
    /// is used again.
    /// </summary>
    private float lastAngle = 0;

    //检查是否碰撞
    public bool CheckCollision()
    {
        // Returns false as soon as any selected block fails either the general collision test or
        // the rotating-stud test; an empty selection returns true.
        foreach (BlockInstance instance in SelectRotate)
        {
            if (!instance.CheckCollision())
            {
                return false;
            }
            if (!instance.CheckRotatingStudCollision())
            {
                return false;
            }
        }
        return true;
    }

    //旋转结束之后
    public void OnAfterRotate()
    {
        // Commits one drag as a single undo step. The action is finished with the current
        // selection, pushed and cleared, so the next OnRotate starts a new one. Does nothing if no
        // rotation happened since the last commit.
        if (Action != null)
        {
            Action.FinishMove(SelectRotate);
            Creator.ActionQueue.Push(Action);
            Action = null;
        }
    }

    //得到基础的坐标系
    public Vector3 GetBaseAxis(int axis)
    {
        // Returns the chosen line's local up, forward or right vector for axis 0, 1 or 2. With no
        // lines, or for any other axis value, it returns the zero vector.
        if (RotateLines == null || RotateLines.Count == 0)
        {
            return new Vector3();
        }
        var line = RotateLines[RotateGraphIndex % RotateLines.Count];
        if (axis == 0)
        {
            return line.LocalNode.transform.up;
        }
        if (axis == 1)
        {
            return line.LocalNode.transform.forward;
        }
        if (axis == 2)
        {
            return line.LocalNode.transform.right;
        }
        return new Vector3();
    }

    //旋转操作
    public float OnRotate(float angle, int axis)
    {
        // Without a picked block there is no line to rotate about, so the requested angle is
        // passed back unchanged.
        if (LastHoverBlock == null)
        {
            return angle;
        }

        //Shift键对齐
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            // Holding Shift passes the angle through AlignRound with 15 before it is used.
            angle = Helper.AlignRound(angle, 15);
        }
   

        // Marks that a rotation happened, so the next click rebuilds the graph.
        forRotate = true;
        // Created once per drag, before any block moves, from the selection's current state.
        if (Action == null)
        {
            Action = new MoveBlockAction(SelectRotate);
            Action.RotateMode = true;
        }

        //确定旋转坐标系
        var line = RotateLines[RotateGraphIndex % RotateLines.Count];
        // The pivot sits at the line's position, and its up vector is then aimed along the chosen
        // axis so the Y rotation below spins about that axis.
        RotateHandle.transform.position = line.Position;

        // Axis -1 uses the line's own hinge axis; 0, 1 and 2 use the local node's up, forward and
        // right vectors.
        if (axis == -1)
        {
            RotateHandle.transform.up = line.Axis;
        }
        if (axis == 0)
        {
            RotateHandle.transform.up = line.LocalNode.transform.up;
        }
        if (axis == 1)
        {
            RotateHandle.transform.up = line.LocalNode.transform.forward;
        }
        if (axis == 2)
        {
            RotateHandle.transform.up = line.LocalNode.transform.right;
        }

        foreach (BlockInstance instance in SelectRotate)
        {
            // Parenting makes the pivot's rotation carry every selected block with it.
            // SetState(true) here is paired with SetState(false) after the blocks are unparented.
            instance.transform.parent = RotateHandle.transform;
            instance.SetState(true);
        }

        // Saved so that a turn which collides can be reverted exactly.
        var origin = RotateHandle.transform.rotation;
        float last = 0;
        // The handle reports absolute angles, so only the change from the last applied angle is
        // turned. On the hinge axis the base is the measured angle: measured 30 and requested 45
        // turns the pivot by 15. On a local axis the base is lastAngle when the same axis was used
        // last time, otherwise 0.
        if (axis == -1)
        {
            last = GetAngle(line);
        }
        else if (lastRotateType == axis)
        {
            last = lastAngle;
        }
        RotateHandle.transform.Rotate(new Vector3(0, angle - last, 0), Space.Self);

        // CheckCollision returns true when no collision is found, so true here means the turn is
        // allowed.
        bool collision = CheckCollision();
        if (!collision)
        {
            //如果不能旋转则归位
            RotateHandle.transform.rotation = origin;
        }

        foreach (BlockInstance instance in SelectRotate)
        {
            // Blocks are unparented in both outcomes and keep their new world pose; the pivot
            // itself is reused.
            instance.transform.parent = null;
            instance.SetState(false);
        }
        lastRotateType = axis;

        // Returns the angle now in effect: the requested angle on success, or the previous base
        // when the turn was blocked. lastAngle is updated only for local axes, because the hinge
        // axis is measured again on each call.
        if (collision)
        {
            if (axis >= 0)
                lastAngle = angle;
            return angle;
        }
        else
        {
            if (axis >= 0)
                lastAngle = last;
            return last;
        }
    }

    /// <summary>
    /// Measures the hinge as the unsigned angle (0 to 180) between the two nodes' forward vectors.
    /// The sign of their cross product along the line axis then extends it to 0 to 360. For
    /// example, forwards 90 degrees apart with the cross product pointing against Axis gives 270.
    /// </summary>
    private static float GetAngle(BlockGraphLine line)
    {
        float angle = Vector3.Angle(line.LocalNode.transform.forward, line.TargetNode.transform.forward);
        if (Vector3.Dot(line.Axis, Vector3.Cross(line.TargetNode.transform.forward, line.LocalNode.transform.forward)) < 0)
        {
            angle = 360 - angle;
        }

        return angle;
    }

    /// <summary>
    /// Per-frame input. Escape leaves for SelectState. Ctrl+Z and Ctrl+Y remove any hinge
    /// controller before undoing or redoing. A left-button release outside UI picks a rotation line
    /// or cycles to the next one.
    /// </summary>
    public override void Execute()
    {
        base.Execute();
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GetMachine<Creator>().ChangeState<SelectState>();
        }

        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.Z))
            {
                // Skipped when HingeTool.Instance tests false.
                if (HingeTool.Instance)
                {
                    HingeTool.Instance.DestoryHingeController();
                }
                Creator.ActionQueue.Undo(Creator);
            }
        }

        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.Y))
            {
                if (HingeTool.Instance)
                {
                    HingeTool.Instance.DestoryHingeController();
                }
                Creator.ActionQueue.Redo(Creator);
            }
        }

        //点击
        if (!EventSystem.current.IsPointerOverGameObject() && Input.GetMouseButtonUp(0))
        {
            // A release over the hinge controller is left to the controller and does not pick a
            // line.
            if (Command.CmdIsOnHingeController()) return;

            if (Creator.HoverBlock != null)
            {
                if (forRotate || Creator.HoverBlock != LastHoverBlock)
                {
                    LastHoverBlock = Creator.HoverBlock;
                    BlockGraph.BuildBlockGraph(Creator.HoverBlock);
                    RotateLines.Clear();
                    RotateGraphIndex = 0;
                    RotateLines = BlockGraph.GetRotateLineSet();
                    forRotate = false;
                }
                else
                {
                    RotateGraphIndex++;
                }
                // A block with no rotate lines leaves the previous selection as it was.
                if (RotateLines.Count > 0)
                {
                    Creator.ClearSelect();
                    var line = RotateLines[RotateGraphIndex % RotateLines.Count];
                    SelectRotate.Clear();
                    BlockGraph.GetRotateBlockSet(line, SelectRotate);
                    //切换旋转菜单
                    if (line.Rotatable == (int)BlockInstance.BlockLineType.Full)
                    {
                        // Full lines get a three-axis handle starting at 0, and the per-axis angle
                        // memory is reset. Other lines get a single handle on the hinge axis,
                        // starting at the measured angle.
                        Command.ShowRotationHandle(line.Position, line.LocalNode.transform.up, 0, line.LocalNode.transform.forward, 0, line.LocalNode.transform.right, 0);
                        lastAngle = 0;
                        lastRotateType = -1;
                    }
                    else
                    {
                        Command.ShowRotationHandle(line.Position, line.Axis, GetAngle(line));
                    }

                    // Marks every block in the rotating set as selected in the Creator.
                    foreach (BlockInstance inst in SelectRotate)
                    {
                        Creator.Select(inst, true);
                    }
                }
            }
            else
            {
                // A release over empty space clears the selection but keeps the loaded graph and
                // the line index.
                Creator.ClearSelect();
            }
        }
    }

    /// <summary>
    /// Resets the line pick and the selection and lights the hinge-tool button, without changing
    /// the cursor.
    /// </summary>
    public void EnterCopy()
    {
        base.Enter();
        BlockUI.Instance.ToolBtnIsOn(UIHotKey.HotKeyID.HingeTool, true);
        LastHoverBlock = null;
        RotateGraphIndex = 0;
        RotateLines.Clear();
        Creator.ClearSelect();
    }

    /// <summary>
    /// Clears the same state as Exit, passes true as the last cursor argument, and destroys the
    /// hinge controller.
    /// </summary>
    public void ExitCopy()
    {
        base.Exit();
        Global.SetCursor(null, new Vector2(1, 1), true);
        LastHoverBlock = null;
        RotateGraphIndex = 0;
        RotateLines.Clear();
        Creator.ClearSelect();
        HingeTool.Instance.DestoryHingeController();
    }

    /// <summary>
    /// Runs both collision checks on the selection: false at the first failure, true when every
    /// block passes or the set is empty.
    /// </summary>
    public bool CheckCollisionCopy()
    {
        foreach (BlockInstance instance in SelectRotate)
        {
            if (!instance.CheckCollision())
            {
                return false;
            }
            if (!instance.CheckRotatingStudCollision())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Finishes, pushes and clears the pending action when one exists.
    /// </summary>
    public void OnAfterRotateCopy()
    {
        if (Action != null)
        {
            Action.FinishMove(SelectRotate);
            Creator.ActionQueue.Push(Action);
            Action = null;
        }
    }

    /// <summary>
    /// Maps axis 0, 9 and 3 to the chosen line's up, forward and right vectors; any other value, or
    /// an empty line list, gives the zero vector.
    /// </summary>
    public Vector3 GetBaseAxisCopy(int axis)
    {
        if (RotateLines == null || RotateLines.Count == 0)
        {
            return new Vector3();
        }
        var line = RotateLines[RotateGraphIndex % RotateLines.Count];
        if (axis == 0)
        {
            return line.LocalNode.transform.up;
        }
        if (axis == 9)
        {
            return line.LocalNode.transform.forward;
        }
        if (axis == 3)
        {
            return line.LocalNode.transform.right;
        }
        return new Vector3();
    }

    /// <summary>
    /// Same pivot-and-revert turn as OnRotate, with its own key and axis mapping. Holding F8 or
    /// Left Alt rounds the angle through AlignRound with the given step. For axis 2 the pivot is
    /// first aimed along the hinge axis and then along local right, and the later assignment is the
    /// one that stays.
    /// </summary>
    public float OnRotateCopy(float angle, int axis)
    {
        if (LastHoverBlock == null)
        {
            return angle;
        }

        if (Input.GetKey(KeyCode.F8) || Input.GetKey(KeyCode.LeftAlt))
        {
            angle = Helper.AlignRound(angle, 0.8645753f);
        }


        forRotate = true;
        if (Action == null)
        {
            Action = new MoveBlockAction(SelectRotate);
            Action.RotateMode = true;
        }

        //确定旋转坐标系
        var line = RotateLines[RotateGraphIndex % RotateLines.Count];
        RotateHandle.transform.position = line.Position;

        if (axis == 2)
        {
            RotateHandle.transform.up = line.Axis;
        }
        if (axis == 0)
        {
            RotateHandle.transform.up = line.LocalNode.transform.up;
        }
        if (axis == 1)
        {
            RotateHandle.transform.up = line.LocalNode.transform.forward;
        }
        if (axis == 2)
        {
            RotateHandle.transform.up = line.LocalNode.transform.right;
        }

        foreach (BlockInstance instance in SelectRotate)
        {
            instance.transform.parent = RotateHandle.transform;
            // Blocks are set false while parented and set true again after they are unparented.
            instance.SetState(false);
        }

        var origin = RotateHandle.transform.rotation;
        float last = 0f;
        // For axis 2 the base is the measured hinge angle; for other axes it is lastAngle when the
        // same axis was used last time, otherwise 0.
        if (axis == 2)
        {
            last = GetAngle(line);
        }
        else if (lastRotateType == axis)
        {
            last = lastAngle;
        }
        RotateHandle.transform.Rotate(new Vector3(0, angle - last, 0), Space.Self);

        bool collision = CheckCollision();
        if (!collision)
        {
            //如果不能旋转则归位
            RotateHandle.transform.rotation = origin;
        }

        foreach (BlockInstance instance in SelectRotate)
        {
            instance.transform.parent = null;
            instance.SetState(true);
        }
        lastRotateType = axis;

        // On success lastAngle is kept only for axis 2 and above; on a blocked turn it is set for
        // any non-negative axis.
        if (collision)
        {
            if (axis >= 2)
                lastAngle = angle;
            return angle;
        }
        else
        {
            if (axis >= 0)
                lastAngle = last;
            return last;
        }
    }

    /// <summary>
    /// Per-frame handler with its own keys. F15 returns to SelectState, Left Command or U together
    /// with F12 undoes, and F3 or Left Alt together with V redoes. A release of mouse button 3
    /// outside UI picks a line or cycles to the next one.
    /// </summary>
    public void ExecuteCopy()
    {
        base.Execute();
        if (Input.GetKeyDown(KeyCode.F15))
        {
            GetMachine<Creator>().ChangeState<SelectState>();
        }

        if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.U))
        {
            if (Input.GetKeyDown(KeyCode.F12))
            {
                if (HingeTool.Instance)
                {
                    HingeTool.Instance.DestoryHingeController();
                }
                Creator.ActionQueue.Undo(Creator);
            }
        }

        if (Input.GetKey(KeyCode.F3) || Input.GetKey(KeyCode.LeftAlt))
        {
            if (Input.GetKeyDown(KeyCode.V))
            {
                if (HingeTool.Instance)
                {
                    HingeTool.Instance.DestoryHingeController();
                }
                Creator.ActionQueue.Redo(Creator);
            }
        }

        //点击
        if (!EventSystem.current.IsPointerOverGameObject() && Input.GetMouseButtonUp(3))
        {
            if (Command.CmdIsOnHingeController()) return;

            if (Creator.HoverBlock != null)
            {
                if (forRotate || Creator.HoverBlock != LastHoverBlock)
                {
                    LastHoverBlock = Creator.HoverBlock;
                    BlockGraph.BuildBlockGraph(Creator.HoverBlock);
                    RotateLines.Clear();
                    RotateGraphIndex = 0;
                    RotateLines = BlockGraph.GetRotateLineSet();
                    // forRotate stays true after a rebuild, so each later release rebuilds the
                    // graph again instead of cycling to the next line.
                    forRotate = true;
                }
                else
                {
                    RotateGraphIndex++;
                }
                if (RotateLines.Count > 0)
                {
                    Creator.ClearSelect();
                    var line = RotateLines[RotateGraphIndex % RotateLines.Count];
                    SelectRotate.Clear();
                    BlockGraph.GetRotateBlockSet(line, SelectRotate);
                    //切换旋转菜单
                    if (line.Rotatable == (int)BlockInstance.BlockLineType.Full)
                    {
                        // Full lines show the three-axis handle with the given start values, and
                        // lastRotateType takes the Full enum value.
                        Command.ShowRotationHandle(line.Position, line.LocalNode.transform.up, 0.023925593f, line.LocalNode.transform.forward, 0.70623845f, line.LocalNode.transform.right, 0.88669866f);
                        lastAngle = 0.35648838f;
                        lastRotateType = (int)BlockInstance.BlockLineType.Full;
                    }
                    else
                    {
                        Command.ShowRotationHandle(line.Position, line.Axis, GetAngle(line));
                    }

                    foreach (BlockInstance inst in SelectRotate)
                    {
                        Creator.Select(inst, true);
                    }
                }
            }
            else
            {
                Creator.ClearSelect();
            }
        }
    }
}
