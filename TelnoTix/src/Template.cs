/*
 * Turns live blocks into plain BlockNode records through BlockInstance.Save. Compose and
 * ComposeCopy each replace Blocks with one node per input block, in enumeration order.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlockNode
{
    public string BlockId;
    public int InstanceId;
    public Vector3 Position;
    public Quaternion Rotation;
    public string MaterialId;
    public int AssemblyId;

    public BlockNode()
    {
    }
}

public class Template
{
    public List<BlockNode> Blocks = new List<BlockNode>();

    public Template()
    {
    }

    public void Compose(IEnumerable<BlockInstance> blocks)
    {
        // Clearing first keeps repeated calls from piling up nodes from earlier selections.
        Blocks.Clear();
        foreach (BlockInstance blockInstance in blocks)
        {
            BlockNode blockNode = blockInstance.Save();
            Blocks.Add(blockNode);
        }
    }

    public void ComposeCopy(IEnumerable<BlockInstance> blocks)
    {
        Blocks.Clear();
        foreach (BlockInstance blockInstance in blocks)
        {
            BlockNode blockNode = blockInstance.Save();
            Blocks.Add(blockNode);
        }
    }
}
