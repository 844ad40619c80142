/*
 * Keeps a static set of blocks that are about to move, and refreshes connection open states in two
 * passes. MarkDirty and then Update run before a drag; UpdateSelection runs after the drop and
 * also empties the set.
 */
using System.Collections.Generic;

// 连接点打开 / 关闭状态的统一刷新
public static class ConnectivityManager
{
    static HashSet<BlockInstance> dirty = new HashSet<BlockInstance>();

    public static void Reset()
    {
        dirty.Clear();
    }

    // 将要一起移动的积木
    public static void MarkDirty(IEnumerable<BlockInstance> blocks)
    {
        dirty.UnionWith(blocks);
    }

    // 拖动前：移动的积木与不动的积木之间的连接点打开，同一边的按实际啮合
    public static void Update()
    {
        foreach (var block in Creator.Instance.Blocks.Values)
        {
            bool moving = dirty.Contains(block);
            // Only neighbours on the same side count. For a moving block A and a still block B,
            // the filter is false for B when recalculating A and false for A when recalculating B,
            // so their shared points open.
            block.ReCalculateConnectiveActivity(other => dirty.Contains(other) == moving);
        }
    }

    // 放下后：选中的积木和与它们相连的积木重新计算
    public static void UpdateSelection()
    {
        // The list starts with the selection and is passed to GetConnectBlock for each selected
        // block; every block in the list is then recalculated.
        var blocks = new List<BlockInstance>(Creator.Instance.SelectedBlocks.Values);
        foreach (var block in Creator.Instance.SelectedBlocks.Values)
        {
            block.GetConnectBlock(blocks);
        }
        foreach (var block in blocks)
        {
            block.ReCalculateConnectiveActivity();
        }
        dirty.Clear();
    }
}
