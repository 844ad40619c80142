using System.Collections.Generic;
using System.Linq;
using ByTheTale.StateMachine;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 复制工具：点击积木（点在选中的积木上则复制整个选择），副本跟随鼠标，放下后继续复制
/// </summary>
public class CloneState : State
{
    Vector3 _downPos;
    BlockInstance _block;
    Vector3 _downHitPoint;

    public CloneState() { }

    public Creator Creator { get { return GetMachine<Creator>(); } }

    public override void Enter()
    {
        base.Enter();
        BlockUI.Instance.ToolBtnIsOn(UIHotKey.HotKeyID.CloneTool, true);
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

        if (!EventSystem.current.IsPointerOverGameObject() && Input.GetMouseButtonDown(0))
        {
            _downPos = Input.mousePosition;
            _block = Creator.HoverBlock;
            _downHitPoint = Creator.HoverPoint;
        }

        // 按下和松开在同一位置才算点击
        if (Input.GetMouseButtonUp(0))
        {
            if (_block != null && Input.mousePosition == _downPos)
                Clone(_block);
            _block = null;
        }
    }

    void Clone(BlockInstance block)
    {
        var sources = Creator.SelectedBlocks.ContainsValue(block) ? Creator.SelectedBlocks.Values.ToList() : new List<BlockInstance> { block };
        GameObject container = Creator.Container;
        Structile.Helper.Reset(container.transform);
        container.transform.position = _downHitPoint;

        Creator.ClearSelect();
        BlockInstance dragging = null;
        foreach (var src in sources)
        {
            var copy = BlockInstanceManager.Create(src.Ref.ID, src.MaterialId);
            copy.transform.SetPositionAndRotation(src.transform.position, src.transform.rotation);
            copy.Load();
            Creator.Select(copy);
            copy.transform.parent = container.transform;
            copy.transform.localScale = new Vector3(1, 1, 1);
            if (src == block)
                dragging = copy;
        }

        var move = Creator.GetState<MoveState>();
        move.DraggingBlock = dragging;
        move.CreateMode = true;
        move.CloneMode = true;
        Creator.ChangeState<MoveState>();
    }
}
