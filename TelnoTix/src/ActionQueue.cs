/*
 * Records undoable block operations and replays them as a linear history. _done splits _actions
 * into steps that can be undone (before it) and steps that can be redone (after it). Undo and Redo
 * clear the Creator's selection and then move that split by one. Every change except Clear marks
 * the document unsaved.
 */
using System.Collections.Generic;

/// <summary>
/// 一步可撤销的操作：构造时记录数据，Undo/Redo 对 Creator 还原或重做
/// </summary>
public abstract class BlockAction
{
    public abstract void Undo(Creator creator);
    public abstract void Redo(Creator creator);

    // 按 InstanceID 找到仍在场景中的积木
    protected static IEnumerable<BlockInstance> Find(Creator creator, IEnumerable<int> ids)
    {
        foreach (int id in ids)
        {
            BlockInstance block;
            if (creator.Blocks.TryGetValue(id, out block))
                yield return block;
        }
    }

    // 重算这些积木及与它们相连的积木的连接点
    protected static void Reconnect(List<BlockInstance> blocks)
    {
        // all starts as the given blocks, and GetConnectBlock appends the neighbours each of them
        // engages now, so partners that were gained or lost also get their open state
        // recalculated.
        var all = new List<BlockInstance>(blocks);
        foreach (var block in blocks)
            block.GetConnectBlock(all);
        foreach (var block in all)
            block.ReCalculateConnectiveActivity();
    }
}

/// <summary>
/// 撤销/重做队列
/// </summary>
public class ActionQueue
{
    List<BlockAction> _actions = new List<BlockAction>();
    int _done;

    // 可撤销的步数
    public int Count { get { return _done; } }

    // 记录一步已经执行的操作，丢弃重做分支
    public void Push(BlockAction action)
    {
        // Example: with 5 actions and _done at 3 after two undos, this removes the last 2 and
        // appends the new one, leaving 4 actions with _done at 4.
        _actions.RemoveRange(_done, _actions.Count - _done);
        _actions.Add(action);
        _done++;
        Changed();
    }

    public void Undo(Creator creator)
    {
        if (_done == 0)
            return;
        // 被删除的积木不能留在选择里
        creator.ClearSelect();
        _actions[--_done].Undo(creator);
        Changed();
    }

    public void Redo(Creator creator)
    {
        if (_done == _actions.Count)
            return;
        creator.ClearSelect();
        _actions[_done++].Redo(creator);
        Changed();
    }

    public void Clear()
    {
        _actions.Clear();
        _done = 0;
    }

    static void Changed()
    {
        Creator.Instance.Document.HaveUnsaveChange = true;
    }
}
