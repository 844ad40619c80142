/*
 * Shared frame loop for the one-click tools. On entry it lights the tool's button. Each frame, Esc
 * returns to SelectState, Ctrl+Z and Ctrl+Y undo or redo, and a matching press and release on a
 * block becomes an OnClick call in the subclass.
 */
using ByTheTale.StateMachine;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 点击工具（复制、删除、吸色）共用：Esc 回到选择，Ctrl+Z/Y 撤销重做，
/// 在积木上按下并在同一位置松开才算一次点击
/// </summary>
public abstract class ClickToolState : State
{
    Vector3 _downPos;
    Vector3 _downHitPoint;
    BlockInstance _block;

    public Creator Creator { get { return GetMachine<Creator>(); } }

    protected abstract UIHotKey.HotKeyID ToolID { get; }

    protected abstract void OnClick(BlockInstance block, Vector3 hitPoint);

    public override void Enter()
    {
        base.Enter();
        BlockUI.Instance.ToolBtnIsOn(ToolID, true);
        _block = null;
    }

    public override void Execute()
    {
        base.Execute();
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Creator.ChangeState<SelectState>();
            return;
        }

        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.Z))
                Creator.ActionQueue.Undo(Creator);
            if (Input.GetKeyDown(KeyCode.Y))
                Creator.ActionQueue.Redo(Creator);
        }

        // The press records the block and hit point under the cursor; presses over the UI are
        // ignored.
        if (!EventSystem.current.IsPointerOverGameObject() && Input.GetMouseButtonDown(0))
        {
            _downPos = Input.mousePosition;
            _block = Creator.HoverBlock;
            _downHitPoint = Creator.HoverPoint;
        }

        if (Input.GetMouseButtonUp(0))
        {
            // The release must land on the exact pixel of the press, and OnClick gets the block
            // and point from the press, not from the release.
            if (_block != null && Input.mousePosition == _downPos)
                OnClick(_block, _downHitPoint);
            _block = null;
        }
    }
}
