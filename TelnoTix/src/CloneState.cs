/*
 * Copies the clicked block, or the whole selection when the clicked block is part of it, and hands
 * the copies to MoveState to follow the mouse.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 复制工具：点击积木（点在选中的积木上则复制整个选择），副本跟随鼠标，放下后继续复制
/// </summary>
public class CloneState : ClickToolState
{
    public CloneState() { }

    protected override UIHotKey.HotKeyID ToolID { get { return UIHotKey.HotKeyID.CloneTool; } }

    protected override void OnClick(BlockInstance block, Vector3 hitPoint)
    {
        var sources = Creator.SelectedBlocks.ContainsValue(block) ? Creator.SelectedBlocks.Values.ToList() : new List<BlockInstance> { block };
        GameObject container = Creator.Container;
        Structile.Helper.Reset(container.transform);
        // Anchoring the container at the hit point makes the group move relative to the spot where
        // the block was clicked.
        container.transform.position = hitPoint;

        Creator.ClearSelect();
        BlockInstance dragging = null;
        foreach (var src in sources)
        {
            var copy = BlockInstanceManager.Create(src.Ref.ID, src.MaterialId);
            copy.transform.SetPositionAndRotation(src.transform.position, src.transform.rotation);
            copy.Load();
            Creator.Select(copy);
            // Assigning parent keeps the world pose set above, so the copies keep the sources'
            // layout inside the container.
            copy.transform.parent = container.transform;
            copy.transform.localScale = new Vector3(1, 1, 1);
            if (src == block)
                dragging = copy;
        }

        // The copy of the clicked block drags the others, and the flags tell MoveState that these
        // are new clones.
        var move = Creator.GetState<MoveState>();
        move.DraggingBlock = dragging;
        move.CreateMode = true;
        move.CloneMode = true;
        Creator.ChangeState<MoveState>();
    }
}
