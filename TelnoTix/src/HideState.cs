/*
 * Implements a hide tool as a state-machine state. Entering it lights the tool button, sets an
 * eraser cursor and hides any blocks already selected. Each frame, Execute reads the left mouse
 * button: a click without movement selects and hides the block under the pointer, while a drag
 * that starts on empty space rebuilds the selection from a box and hides it on release. Shift
 * shortcuts select root blocks to hide, undo and redo, and Escape switches to SelectState.
 */
using ByTheTale.StateMachine;
using UnityEngine;

public class HideState : State
{
    Vector3 _downPos;
    BlockInstance _blockInstance;
    Vector3 _downHitPoint;

    //_pick switch
    bool _pickSwitchPickable;

    public HideState() { }

    public override void Enter()
    {
        base.Enter();

        BlockUI.Instance.ToolBtnIsOn(UIHotKey.HotKeyID.HideTool, true);
        Global.SetCursor(Resources.Load("Cursor/eraser") as Texture2D, new Vector2(1, 1), false);

        if (this.Creator.SelectedBlocks.Count > 0)
        {
            HideSelect();
        }
    }
    public override void Exit()
    {
        base.Exit();

        Global.SetCursor(null, new Vector2(1, 1), false);
    }
    public override void Initialize()
    {
        base.Initialize();
    }
    public override void Execute()
    {
        base.Execute();

        var esm = UnityEngine.EventSystems.EventSystem.current;

        if (!esm.IsPointerOverGameObject() && Input.GetMouseButtonDown(0))
        {
            _downPos = Input.mousePosition;
            _blockInstance = GetMachine<Creator>().HoverBlock;
            _downHitPoint = GetMachine<Creator>().HoverPoint;

            if (_blockInstance == null)
                this.Creator.ClearSelect();

            _pickSwitchPickable = true;
        }

        if (!Input.GetMouseButton(0))
        {
            _pickSwitchPickable = false;
        }

        // Equal press and release positions mark a click rather than a drag, so the selection is
        // replaced by the block under the pointer.
        if (Input.GetMouseButtonUp(0) && Input.mousePosition == _downPos)
        {
            this.Creator.ClearSelect();

            if (_blockInstance != null)
            {
                this.Creator.Select(_blockInstance, false);

                HideSelect();
            }
        }

        // Runs only when the press began over no block and the mouse moved, and the selection is
        // rebuilt from the box on every such frame.
        if (!esm.IsPointerOverGameObject() && _pickSwitchPickable && this.Creator.MouseDeltaMove.magnitude > 0 && Input.mousePosition != _downPos && _blockInstance == null)
        {
            var blockInstances = this.Creator.SelectionBox.RefreshBox(Input.mousePosition, _downPos);

            this.Creator.ClearSelect();

            foreach (var block in blockInstances.Values)
            {
                this.Creator.Select(block, false);
            }
        }

        // On release the selection is hidden only if Finish returns true and at least one block is
        // selected.
        if (Input.GetMouseButtonUp(0) && this.Creator.SelectionBox.Finish() && this.Creator.SelectedBlocks.Count > 0)
        {
            HideSelect();
        }


        //Checker
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            if (Input.GetKeyDown(KeyCode.A))
            {
                var blockInstances = UnityEngine.Object.FindObjectsOfType<BlockInstance>();
                foreach (var block in blockInstances)
                {
                    // Blocks with a parent transform are skipped, so only top-level blocks are
                    // selected.
                    if (block.transform.parent != null)
                        continue;

                    this.Creator.Select(block, false);
                }

                HideSelect();
            }
        }

        //Checker
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            if (Input.GetKeyDown(KeyCode.Z))
            {
                this.Creator.ActionQueue.Undo(this.Creator);
            }
        }
        //Checker
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            if (Input.GetKeyDown(KeyCode.Y))
            {
                this.Creator.ActionQueue.Redo(this.Creator);
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            this.Creator.ChangeState<SelectState>();
        }
    }

    /// <summary>
    /// Blocks are made invisible and the undo action is built before ClearSelect, while
    /// SelectedBlocks still holds the blocks being hidden.
    /// </summary>
    void HideSelect()
    {
        foreach (var block in this.Creator.SelectedBlocks.Values)
        {
            block.Visible = false;
        }

        var deleteAction = new HideBlockAction(this.Creator.SelectedBlocks.Values);
        this.Creator.ActionQueue.Push(deleteAction);

        Command.OnHideBlock();
        this.Creator.ClearSelect();
    }

    /// <summary>
    /// Looks up the owning Creator machine on each access rather than caching it.
    /// </summary>
    public Creator Creator
    {
        get { return GetMachine<Creator>(); }
    }
}
