/*
 * Concrete undo steps that ActionQueue replays against a Creator. Each step stores InstanceIDs and
 * data rather than block references, and finds the blocks again through Find, so a block that is
 * no longer in the scene is skipped. The snapshot actions recreate blocks under their old IDs,
 * which keeps the IDs stored by other steps valid. After moves and re-creation, the connection
 * state of the affected blocks is recalculated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 移动/旋转：记录每块积木开始和结束时的位置与姿态
/// </summary>
public class MoveBlockAction : BlockAction
{
    // 铰链旋转：积木之间的连接不变
    public bool RotateMode;
    /// <summary>
    /// Both maps are keyed by InstanceID; _to stays null until one of the FinishMove overloads
    /// records the end poses.
    /// </summary>
    Dictionary<int, (Vector3 pos, Quaternion rot)> _from, _to;

    public MoveBlockAction(IEnumerable<BlockInstance> blocks)
    {
        _from = Record(blocks);
    }

    public void FinishMove(Dictionary<int, BlockInstance> blocks)
    {
        _to = Record(blocks.Values);
    }

    public void FinishMove(List<BlockInstance> blocks)
    {
        _to = Record(blocks);
    }

    public override void Undo(Creator creator)
    {
        Apply(creator, _from);
    }

    public override void Redo(Creator creator)
    {
        Apply(creator, _to);
    }

    static Dictionary<int, (Vector3, Quaternion)> Record(IEnumerable<BlockInstance> blocks)
    {
        // ToDictionary throws if two of the blocks share an InstanceID.
        return blocks.ToDictionary(b => b.InstanceID, b => (b.transform.position, b.transform.rotation));
    }

    void Apply(Creator creator, Dictionary<int, (Vector3 pos, Quaternion rot)> poses)
    {
        var blocks = Find(creator, poses.Keys).ToList();
        // 原来相连的积木
        var connected = new List<BlockInstance>(blocks);
        foreach (var block in blocks)
            block.GetConnectBlock(connected);
        foreach (var block in blocks)
        {
            var pose = poses[block.InstanceID];
            block.transform.SetPositionAndRotation(pose.pos, pose.rot);
        }
        // 铰链旋转不改变连接，移动后重算
        if (!RotateMode)
            Reconnect(connected);
    }
}

/// <summary>
/// 新建/删除共用：构造时保存积木快照，按原 InstanceID 重建
/// </summary>
public abstract class BlockSnapshotAction : BlockAction
{
    List<BlockNode> _nodes;

    protected BlockSnapshotAction(IEnumerable<BlockInstance> blocks)
    {
        // The snapshot is taken when the action is constructed, so later changes to these blocks
        // are not part of it.
        _nodes = blocks.Select(b => b.Save()).ToList();
    }

    protected void Create(Creator creator)
    {
        // Each node is rebuilt under its saved InstanceId; then all rebuilt blocks, together with
        // whatever they now engage, are reconnected.
        Reconnect(_nodes.Select(n => creator.CreateBlockByNode(n, n.InstanceId)).ToList());
    }

    protected void Delete(Creator creator)
    {
        foreach (var block in Find(creator, _nodes.Select(n => n.InstanceId)).ToList())
            creator.DeleteBlockInternal(block);
    }
}

public class CreateBlockAction : BlockSnapshotAction
{
    public CreateBlockAction(IEnumerable<BlockInstance> blocks) : base(blocks) { }

    public override void Undo(Creator creator)
    {
        Delete(creator);
    }

    public override void Redo(Creator creator)
    {
        Create(creator);
    }
}

public class DeleteBlockAction : BlockSnapshotAction
{
    public DeleteBlockAction(IEnumerable<BlockInstance> blocks) : base(blocks) { }

    public override void Undo(Creator creator)
    {
        Create(creator);
    }

    public override void Redo(Creator creator)
    {
        Delete(creator);
    }
}

/// <summary>
/// 涂色：构造时记下原来的颜色
/// </summary>
public class PaintBlockAction : BlockAction
{
    Dictionary<int, string> _old = new Dictionary<int, string>();
    string _new;

    public PaintBlockAction(IEnumerable<BlockInstance> blocks, string materialId)
    {
        foreach (var block in blocks)
            _old[block.InstanceID] = block.MaterialId;
        _new = materialId;
    }

    public PaintBlockAction(BlockInstance block, string materialId) : this(new[] { block }, materialId) { }

    public override void Undo(Creator creator)
    {
        foreach (var block in Find(creator, _old.Keys))
            block.SetMaterial(_old[block.InstanceID]);
    }

    public override void Redo(Creator creator)
    {
        foreach (var block in Find(creator, _old.Keys))
            block.SetMaterial(_new);
    }
}

/// <summary>
/// 显示/隐藏：Blocks 为被改变的积木 ID
/// </summary>
public abstract class VisibleBlockAction : BlockAction
{
    /// <summary>
    /// This list is public so a caller can fill it; ShowBlockAction has no constructor of its own
    /// that does so.
    /// </summary>
    public List<int> Blocks = new List<int>();

    protected void SetVisible(Creator creator, bool visible)
    {
        foreach (var block in Find(creator, Blocks))
            block.Visible = visible;
    }
}

public class ShowBlockAction : VisibleBlockAction
{
    public override void Undo(Creator creator)
    {
        SetVisible(creator, false);
    }

    public override void Redo(Creator creator)
    {
        SetVisible(creator, true);
    }
}

public class HideBlockAction : VisibleBlockAction
{
    public HideBlockAction(IEnumerable<BlockInstance> blocks)
    {
        Blocks.AddRange(blocks.Select(b => b.InstanceID));
    }

    public override void Undo(Creator creator)
    {
        SetVisible(creator, true);
    }

    public override void Redo(Creator creator)
    {
        SetVisible(creator, false);
    }
}
