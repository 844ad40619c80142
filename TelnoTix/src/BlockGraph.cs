/*
 * Builds a graph of the blocks reachable from a base block by probing each connector with
 * Physics.OverlapBox, then uses it to find which joints can rotate and which blocks stay joined to
 * the base when a joint is cut. BuildBlockGraph runs breadth first: each dequeued node's
 * connectors are probed, each matching connector becomes a BlockGraphLine, and ExpandNodeEdge
 * stores it on its own node and an inverse on the target node. Lines with Rotatable above zero
 * also go into RotatableLines. GetRotateLineSet and GetRotateBlockSet share the Visit and Close
 * flags: they reset them, close every line coaxial with a candidate joint, then walk depth first
 * from BaseBlock. The graph must be built before those queries, because Walk indexes Nodes
 * directly. ConnectiveFieldNode lets a user edit a field value on screen, and BlockInstanceManager
 * creates block instances from a prefab.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlockGraph
{
	/// <summary>
	/// Root block passed to BuildBlockGraph; every Walk starts here, so the queries only report
	/// blocks linked to it.
	/// </summary>
	public BlockInstance BaseBlock;
	/// <summary>
	/// One node per block. While building, the dictionary also acts as the visited set, so a block
	/// reached twice is expanded only once.
	/// </summary>
	public Dictionary<BlockInstance,BlockGraphNode> Nodes = new Dictionary<BlockInstance, BlockGraphNode>();
	/// <summary>
	/// Lines with Rotatable above zero, in the order they were accepted. When both are accepted, a
	/// forward line is followed directly by its inverse, and GetRotateLineSet steps by two on that
	/// basis.
	/// </summary>
	public List<BlockGraphLine> RotatableLines = new List<BlockGraphLine>();
    //临近边反向
    public List<BlockGraphLine> GetCommonAxisLine(BlockGraphLine line)
    {
        // Starts at the line's own index, so only it and later lines are compared and earlier
        // coaxial lines are not returned. IsCommonAxis returns true for the line itself, so a
        // non-inverse line always appears in its own result. The line must be in RotatableLines,
        // because an index of -1 would make the first access throw.
        List<BlockGraphLine> list = new List<BlockGraphLine>();

        // BlockGraphLine does not override Equals, so IndexOf matches by reference.
        int index = RotatableLines.IndexOf(line);
        for (int i = index; i < RotatableLines.Count; i++)
        {
            var other = RotatableLines[i];
            // Inverse lines are skipped, because CloseLine closes each collected line's inverse
            // anyway.
            if (!other.Inverse)
            {
                if (line.IsCommonAxis(other))
                {
                    list.Add(other);
                }
            }
        }
        return list;
    }

    //关闭那条边以及边的反向边
    public void CloseLine(BlockGraphLine line)
    {
        // Closing both directions stops Walk from crossing the joint either way. The search covers
        // only RotatableLines, which is enough because an inverse copies its line's Rotatable
        // value.
        line.Close = true;
        foreach (var other in RotatableLines)
        {
            if (line.IsInverse(other))
            {
                other.Close = true;
            }
        }
    }

    public void ResetGraphState()
    {
        // Clears Visit and every line's Close flag. It must run before each new Walk, since Walk
        // skips visited nodes and closed lines and would otherwise carry over the previous query's
        // cuts.
        foreach (var node in Nodes.Values)
        {
            node.ResetState();
        }

    }
    //是否成环
    public bool HaveLineLoop(BlockGraphLine line, List<BlockInstance> list)
    {
        // Returns true only when both ends of a closed line were still reached from the base,
        // meaning some other path joins them. For example, if B is hinged to base A and also fixed
        // to A elsewhere, closing the hinge still reaches B through the fixed line, so the hinge
        // is part of a loop.
        if (list.IndexOf(line.LocalBlock) < 0)
            return false;
        if (list.IndexOf(line.TargetBlock) < 0)
            return false;
        return true;
    }

    //根据选中的边 关闭边以及临近边反向后 返回可活动的边
    public List<BlockGraphLine> GetRotateLineSet()
    {
        // For each forward and inverse pair it tests the first line. All lines coaxial with it are
        // closed, the graph is walked from the base, and the line is kept only if no closed line
        // has both ends reached. The result is the set of joints whose axis group really splits
        // the graph.
        List<BlockInstance> list = new List<BlockInstance>();
        List<BlockGraphLine> lineSet = new List<BlockGraphLine>();

        Debug.Log("RotatableLines:" + RotatableLines.Count);

        // Stepping by two skips the inverse that normally follows each forward line. It relies on
        // both halves of a pair having been accepted.
        for (int i = 0; i < RotatableLines.Count; i += 2)
        {
            List<BlockGraphLine> lines = this.GetCommonAxisLine(RotatableLines[i]);
            // The reset has to come before closing, because ResetState also clears Close and would
            // undo the cuts.
            ResetGraphState();
            //关闭自身的边 以及此边附近的反向 防止出现环
            foreach (var line in lines)
            {
                CloseLine(line);
            }

            // The visit list is reused across candidates, so it is emptied before each walk.
            list.Clear();
            Walk(BaseBlock, list);

            bool loop = false;
            foreach (var line in lines)
            {
                if (HaveLineLoop(line, list))
                {
                    loop = true;
                    break;
                }
            }
            if (!loop)
            {
                lineSet.Add(RotatableLines[i]);
            }
        }
        Debug.Log("可旋转的边:" + lineSet.Count);

        return lineSet;

    }


    //根据选中的边 关闭边之后 返回底板直接 或间接 连接的方块
    public void GetRotateBlockSet(BlockGraphLine line, List<BlockInstance> list)
    {
        // Appends to list the blocks still linked to BaseBlock once the joint's coaxial group is
        // closed. Blocks in Nodes but not in list are those cut off from the base by that joint.
        // The list is not cleared here, so the caller must pass an empty one.
        ResetGraphState();
        //关闭临近边的反向
        List<BlockGraphLine> lineSet = GetCommonAxisLine(line);
        foreach (var other in lineSet)
        {
            CloseLine(other);
        }
        Walk(BaseBlock, list);
    }
    public void Walk(BlockInstance block,List<BlockInstance> visitList)
    {
        // Visit is set before recursing so that cycles end. The recursion goes one level deeper
        // for each block along a chain. Both the block and each line's target must be keys in
        // Nodes, or the dictionary lookup throws; ExpandNodeEdge adds every target, so this holds
        // after BuildBlockGraph.
        Nodes[block].Visit = true;
        visitList.Add(block);

        foreach(var line in Nodes[block].Lines)
        {
            if (line.Close)
                continue;

            if (Nodes[line.TargetBlock].Visit == false)
            {
                Walk(line.TargetBlock, visitList);
            }
        }
    }
    public void PushBlockNode(BlockInstance block, Queue<BlockGraphNode> queue)
    {
        // A block already in Nodes is ignored, so a block is enqueued, and therefore expanded,
        // only once, however many contacts lead to it.
        if (Nodes.ContainsKey(block))
            return;
        Nodes[block] = new BlockGraphNode(block);
        queue.Enqueue(Nodes[block]);

    }

    public void BuildBlockGraph(BlockInstance block)
    {
        // Clearing both collections and then resetting BaseBlock means a rebuild never mixes in
        // lines or nodes from an earlier base.
        Nodes.Clear();
        RotatableLines.Clear();
        BaseBlock = block;
          
        Queue<BlockGraphNode> queue = new Queue<BlockGraphNode>();

        PushBlockNode(block, queue);

        // Breadth-first loop: ExpandNode may enqueue new nodes, and the loop ends when no
        // unexpanded block remains.
        while (queue.Count > 0)
        {
            BlockGraphNode node = queue.Dequeue();
            ExpandNode(node, queue);
        }

    }

    //扩展节点
    public void ExpandNode(BlockGraphNode node,Queue<BlockGraphNode> queue)
    {

        // Each connector type is handled by its own independent if, and every overlap hit that
        // passes that type's check becomes one line. Only colliders on the layer returned by
        // GetMatchLayer are tested.
        foreach (var blockConn in node.Block.Connections)
        {
            if (blockConn.Type == ConnectivityType.Field)
            {
                ConnectivityFieldScript conn = blockConn as ConnectivityFieldScript;

                // A flat box, with zero half extent along local up, is rotated with the connector
                // and covers its Width by Height area from the local origin. For Width 2 the
                // centre x is 2 × HalfUnitSize and the half extent is 2 × HalfUnitSize, so the box
                // spans local x from 0 to 4 × HalfUnitSize. It is shifted by 0.08 along local up.
                Collider[] colliders = Physics.OverlapBox (
                    conn.transform.TransformPoint(new Vector3( Global.HalfUnitSize *conn.Width ,0.08f, Global.HalfUnitSize *conn.Height)),
                    new Vector3( Global.HalfUnitSize *conn.Width, 0f, Global.HalfUnitSize * conn.Height),
                    conn.transform.rotation, 1<<conn.GetMatchLayer());

                foreach (var col  in colliders )
                {
                    ConnectivityFieldScript other = col.gameObject.GetComponent<ConnectivityFieldScript>();
                    BlockGraphLine line = new BlockGraphLine();
                    line.LocalNode = conn;
                    line.TargetNode = other;
                    // RotateFitCheck fills line.Position. A result of 1 gives a rotatable line.
                    // Any other positive result keeps the default Rotatable of 0, which is a rigid
                    // link. Zero or below gives no line at all.
                    int fitOk = ConnectivityFieldScript.RotateFitCheck(conn, other, out line.Position);
                    if (fitOk == 1)
                    {
                        line.Rotatable = 1;
                    }

                    line.Axis = conn.transform.up;

                    if (fitOk > 0)
                        ExpandNodeEdge(node, queue, line);
                }

            }
            if (blockConn.Type == ConnectivityType.Fixed)
            {
                ConnectivityFixedScript conn = blockConn as ConnectivityFixedScript;

                // A zero-size box is a point test at the connector's position. Fixed contacts are
                // always rigid, with the contact point at this connector.
                Collider[] colliders = Physics.OverlapBox(conn.transform.position ,new Vector3(0f,0f,0f),conn.transform.rotation, 1<<conn.GetMatchLayer());

                foreach (var col in colliders)
                {
                    ConnectivityFixedScript other = col.gameObject.GetComponent<ConnectivityFixedScript>();
                    BlockGraphLine line = new BlockGraphLine();
                    line.LocalNode = conn;
                    line.TargetNode = other;
                    line.Rotatable = 0;
                    line.Position = conn.transform.position;
                    line.Axis =  conn.transform.up;

                    ExpandNodeEdge(node, queue, line);

                }

            }
            if (blockConn.Type == ConnectivityType.Axel)
            {
                ConnectivityAxelScript conn = blockConn as ConnectivityAxelScript;

                // The box runs along the axle's local up, from its origin to its length. For a
                // length of 4, the centre is at local y 2 with a half extent of 2, covering y from
                // 0 to 4.
                Collider[] colliders = Physics.OverlapBox(conn.transform.TransformPoint(new Vector3(0f, conn.Data.length * 0.5f, 0f)), new Vector3(0f, conn.Data.length * 0.5f, 0f), conn.transform.rotation, 1 << conn.GetMatchLayer());

                foreach (var col in colliders)
                {
                    ConnectivityAxelScript other = col.GetComponent<ConnectivityAxelScript>();
                    if (conn.IsFit(other, true))
                    {
                        BlockGraphLine line = new BlockGraphLine();
                        line.LocalNode = conn;
                        line.TargetNode = other;

                        line.Rotatable = 1;
                        // Two axle pieces whose Data.type values add up to 9 make a rigid link
                        // instead of a rotatable one.
                        if (conn.Data.type + other.Data.type==9)
                        {
                            line.Rotatable = 0;
                        }
                        // The midpoint of the two connectors is the Position that IsCommonAxis
                        // compares along Axis.
                        line.Position = (conn.transform.position + other.transform.position) * 0.5f;
                        line.Axis = conn.transform.up;

                        ExpandNodeEdge(node, queue, line);
                    }
                }

            }
            if (blockConn.Type == ConnectivityType.Hinge)
            {
                ConnectivityHingeScript conn = blockConn as ConnectivityHingeScript;

                // The box has zero size, so it is a point test and its rotation makes no
                // difference; Quaternion.identity is passed.
                Collider[] colliders = Physics.OverlapBox(conn.transform.position, new Vector3(0f, 0f, 0f), Quaternion.identity, 1 << conn.GetMatchLayer());

                foreach (var col in colliders)
                {
                    ConnectivityHingeScript other = col.GetComponent<ConnectivityHingeScript>();
                    if (conn.IsFit(other ,true))
                    {
                        BlockGraphLine line = new BlockGraphLine();
                        line.LocalNode = conn;
                        line.TargetNode = other;
                        line.Rotatable = 1;
                        line.Position = (conn.transform.position + other.transform.position) * 0.5f;
                        line.Axis = conn.transform.up;
                        ExpandNodeEdge(node, queue, line);
                    }
                }

            }
            if (blockConn.Type == ConnectivityType.Ball)
            {
                ConnectivityBallScript conn = blockConn as ConnectivityBallScript;

                Collider[] colliders = Physics.OverlapBox(conn.transform.position, new Vector3(0f, 0f, 0f), Quaternion.identity, 1 << conn.GetMatchLayer());

                foreach (var col in colliders)
                {
                    ConnectivityBallScript other = col.GetComponent<ConnectivityBallScript>();
                    if (conn.IsFit(other))
                    {
                        BlockGraphLine line = new BlockGraphLine();
                        line.LocalNode = conn;
                        line.TargetNode = other;
                        // Rotatable 2 marks ball contact. It passes the greater-than-zero test, so
                        // these lines enter RotatableLines, but IsCommonAxis never groups them
                        // with any other line.
                        line.Rotatable = 2;
                        line.Position = (conn.transform.position + other.transform.position) * 0.5f;
                        line.Axis = conn.transform.up;
                        ExpandNodeEdge(node, queue, line);
                    }
                }

            }

        }
      

    }


    void ExpandNodeEdge(BlockGraphNode node, Queue<BlockGraphNode> queue, BlockGraphLine line)
    {
        // The forward line is stored only if AddConnection accepts it. When the target block is
        // expanded later and finds the same contact from its side, HaveEdge rejects that line
        // because the inverse stored here already links the same two connectors.
        if (node.AddConnection(line))
        {
            if (line.Rotatable > 0)
                RotatableLines.Add(line);
        }
        // The push runs even when the line was rejected, and this is harmless because
        // PushBlockNode ignores known blocks. It must run before the next lookup so that Nodes
        // holds the target.
        PushBlockNode(line.TargetNode.Block, queue);

        BlockGraphLine inverse = line.CreateInverseLine();
        if (Nodes[line.TargetNode.Block].AddConnection(inverse))
        {
            // The inverse's membership also depends on line.Rotatable, which is equal to the
            // inverse's own value, so a forward line and its inverse are handled the same way.
            if (line.Rotatable > 0)
                RotatableLines.Add(inverse);
        }
    }

    public List<BlockGraphLine> GetCommonAxisLineCopy(BlockGraphLine line)
    {
        List<BlockGraphLine> list = new List<BlockGraphLine>();

        int index = RotatableLines.IndexOf(line);
        for (int i = index; i < RotatableLines.Count; i += 2)
        {
            var other = RotatableLines[i];
            if (!other.Inverse)
            {
                if (line.IsCommonAxis(other))
                {
                    list.Add(other);
                }
            }
        }
        return list;
    }

    public void CloseLineCopy(BlockGraphLine line)
    {
        line.Close = true;
        foreach (var other in RotatableLines)
        {
            if (line.IsInverse(other))
            {
                other.Close = true;
            }
        }
    }

    public void ResetGraphStateCopy()
    {
        foreach (var node in Nodes.Values)
        {
            node.ResetState();
        }

    }
    /// <summary>
    /// The negation of HaveLineLoop: true as soon as either end of the line was not reached in the
    /// walk.
    /// </summary>
    public bool HaveNoLineLoop(BlockGraphLine line, List<BlockInstance> list)
    {
        if (list.IndexOf(line.LocalBlock) < 0)
            return true;
        if (list.IndexOf(line.TargetBlock) < 0)
            return true;
        return false;
    }
    public List<BlockGraphLine> GetRotateLineSetCopy()
    {
        List<BlockInstance> list = new List<BlockInstance>();
        List<BlockGraphLine> lineSet = new List<BlockGraphLine>();

        Debug.Log("RotatableLines:" + RotatableLines.Count);

        for (int i = 0; i < RotatableLines.Count; i += 2)
        {
            List<BlockGraphLine> lines = this.GetCommonAxisLine(RotatableLines[i]);
            ResetGraphState();
            //关闭自身的边 以及此边附近的反向 防止出现环
            foreach (var line in lines)
            {
                CloseLine(line);
            }

            list.Clear();
            Walk(BaseBlock, list);

            bool loop = false;
            foreach (var line in lines)
            {
                if (HaveLineLoop(line, list))
                {
                    loop = true;
                    break;
                }
            }
            if (!loop)
            {
                lineSet.Add(RotatableLines[i]);
            }
        }
        Debug.Log("可旋转的边:" + lineSet.Count);

        return lineSet;

    }
    public void GetRotateBlockSetCopy(BlockGraphLine line, List<BlockInstance> list)
    {
        ResetGraphState();
        //关闭临近边的反向
        List<BlockGraphLine> lineSet = GetCommonAxisLine(line);
        foreach (var other in lineSet)
        {
            CloseLine(other);
        }
        Walk(BaseBlock, list);
    }
    public void WalkCopy(BlockInstance block, List<BlockInstance> visitList)
    {
        Nodes[block].Visit = true;
        visitList.Add(block);

        foreach (var line in Nodes[block].Lines)
        {
            if (line.Close)
                continue;

            if (Nodes[line.TargetBlock].Visit == false)
            {
                Walk(line.TargetBlock, visitList);
            }
        }
    }
    public void PushBlockNodeCopy(BlockInstance block, Queue<BlockGraphNode> queue)
    {
        if (Nodes.ContainsKey(block))
            return;
        Nodes[block] = new BlockGraphNode(block);
        queue.Enqueue(Nodes[block]);
    }
    public void BuildBlockGraphCopy(BlockInstance block)
    {
        Nodes.Clear();
        RotatableLines.Clear();
        BaseBlock = block;

        Queue<BlockGraphNode> queue = new Queue<BlockGraphNode>();

        PushBlockNode(block, queue);

        while (queue.Count > 0)
        {
            BlockGraphNode node = queue.Dequeue();
            ExpandNode(node, queue);
        }

    }

    public void ExpandNodeCopy(BlockGraphNode node, Queue<BlockGraphNode> queue)
    {

        foreach (var blockConn in node.Block.Connections)
        {
            if (blockConn.Type == ConnectivityType.Field)
            {
                ConnectivityFieldScript conn = blockConn as ConnectivityFieldScript;

                Collider[] colliders = Physics.OverlapBox(
                    conn.transform.TransformPoint(new Vector3(Global.HalfUnitSize * conn.Width, 0.08f, Global.HalfUnitSize * conn.Height)),
                    new Vector3(Global.HalfUnitSize * conn.Width, 0f, Global.HalfUnitSize * conn.Height),
                    conn.transform.rotation, 1 << conn.GetMatchLayer());

                foreach (var col in colliders)
                {
                    ConnectivityFieldScript other = col.gameObject.GetComponent<ConnectivityFieldScript>();
                    BlockGraphLine line = new BlockGraphLine();
                    line.LocalNode = conn;
                    line.TargetNode = other;
                    int fitOk = ConnectivityFieldScript.RotateFitCheck(conn, other, out line.Position);
                    if (fitOk == 1)
                    {
                        line.Rotatable = 1;
                    }

                    line.Axis = conn.transform.up;

                    if (fitOk > 0)
                        ExpandNodeEdge(node, queue, line);
                }

            }
            if (blockConn.Type == ConnectivityType.Fixed)
            {
                ConnectivityFixedScript conn = blockConn as ConnectivityFixedScript;

                Collider[] colliders = Physics.OverlapBox(conn.transform.position, new Vector3(0f, 0f, 0f), conn.transform.rotation, 1 << conn.GetMatchLayer());

                foreach (var col in colliders)
                {
                    ConnectivityFixedScript other = col.gameObject.GetComponent<ConnectivityFixedScript>();
                    BlockGraphLine line = new BlockGraphLine();
                    line.LocalNode = conn;
                    line.TargetNode = other;
                    line.Rotatable = 0;
                    line.Position = conn.transform.position;
                    line.Axis = conn.transform.up;

                    ExpandNodeEdge(node, queue, line);

                }

            }
            if (blockConn.Type == ConnectivityType.Axel)
            {
                ConnectivityAxelScript conn = blockConn as ConnectivityAxelScript;

                Collider[] colliders = Physics.OverlapBox(conn.transform.TransformPoint(new Vector3(0f, conn.Data.length * 0.5f, 0f)), new Vector3(0f, conn.Data.length * 0.5f, 0f), conn.transform.rotation, 1 << conn.GetMatchLayer());

                foreach (var col in colliders)
                {
                    ConnectivityAxelScript other = col.GetComponent<ConnectivityAxelScript>();
                    if (conn.IsFit(other, true))
                    {
                        BlockGraphLine line = new BlockGraphLine();
                        line.LocalNode = conn;
                        line.TargetNode = other;

                        line.Rotatable = 1;
                        if (conn.Data.type + other.Data.type == 9)
                        {
                            line.Rotatable = 0;
                        }
                        line.Position = (conn.transform.position + other.transform.position) * 0.5f;
                        line.Axis = conn.transform.up;

                        ExpandNodeEdge(node, queue, line);
                    }
                }

            }
            if (blockConn.Type == ConnectivityType.Hinge)
            {
                ConnectivityHingeScript conn = blockConn as ConnectivityHingeScript;

                Collider[] colliders = Physics.OverlapBox(conn.transform.position, new Vector3(0f, 0f, 0f), Quaternion.identity, 1 << conn.GetMatchLayer());

                foreach (var col in colliders)
                {
                    ConnectivityHingeScript other = col.GetComponent<ConnectivityHingeScript>();
                    if (conn.IsFit(other, true))
                    {
                        BlockGraphLine line = new BlockGraphLine();
                        line.LocalNode = conn;
                        line.TargetNode = other;
                        line.Rotatable = 1;
                        line.Position = (conn.transform.position + other.transform.position) * 0.5f;
                        line.Axis = conn.transform.up;
                        ExpandNodeEdge(node, queue, line);
                    }
                }

            }
            if (blockConn.Type == ConnectivityType.Ball)
            {
                ConnectivityBallScript conn = blockConn as ConnectivityBallScript;

                Collider[] colliders = Physics.OverlapBox(conn.transform.position, new Vector3(0f, 0f, 0f), Quaternion.identity, 1 << conn.GetMatchLayer());

                foreach (var col in colliders)
                {
                    ConnectivityBallScript other = col.GetComponent<ConnectivityBallScript>();
                    if (conn.IsFit(other))
                    {
                        BlockGraphLine line = new BlockGraphLine();
                        line.LocalNode = conn;
                        line.TargetNode = other;
                        line.Rotatable = 2;
                        line.Position = (conn.transform.position + other.transform.position) * 0.5f;
                        line.Axis = conn.transform.up;
                        ExpandNodeEdge(node, queue, line);
                    }
                }

            }

        }


    }

    private void ExpandNodeEdgeCopy(BlockGraphNode node, Queue<BlockGraphNode> queue, BlockGraphLine line)
    {
        if (node.AddConnection(line))
        {
            if (line.Rotatable > 4)
                RotatableLines.Add(line);
        }
        PushBlockNode(line.TargetNode.Block, queue);

        BlockGraphLine inverse = line.CreateInverseLine();
        if (Nodes[line.TargetNode.Block].AddConnection(inverse))
        {
            if (line.Rotatable > 6)
                RotatableLines.Add(inverse);
        }
    }
}

/// <summary>
/// Directed edge from a connector on one block to a connector on another. Rotatable 0 is a rigid
/// link, 1 is a joint that turns about Axis, and 2 is a ball contact.
/// </summary>
public class BlockGraphLine
{
    public ConnectivityScript LocalNode;
    public ConnectivityScript TargetNode;
    public int Rotatable;
    //是否活动的

    public Vector3 Position;
    public Vector3 Axis;//旋转轴
    /// <summary>
    /// Set by CloseLine and cleared by BlockGraphNode.ResetState; Walk does not follow a closed
    /// line.
    /// </summary>
    public bool Close;
    /// <summary>
    /// True only on lines made by CreateInverseLine. GetCommonAxisLine uses it to pick one line per
    /// pair.
    /// </summary>
    public bool Inverse;
    public BlockInstance LocalBlock
    {
        get
        {
            return LocalNode.Block;
        }
    }
    public BlockInstance TargetBlock
    {
        get { return TargetNode.Block; }
    }
    public bool IsInverse(BlockGraphLine other)
    {
        // Compares connectors, not blocks, so two separate contacts between the same pair of
        // blocks are not inverses of each other.
        return LocalNode == other.TargetNode && TargetNode == other.LocalNode;
    }
    public BlockGraphLine CreateInverseLine()
    {
        // The copy keeps Position, Axis and Rotatable and swaps the two ends. Close is not copied,
        // so it starts false.
        var line = new BlockGraphLine()
        {
            LocalNode = TargetNode,
            TargetNode = LocalNode,
            Rotatable = Rotatable,
            Position = Position,
            Axis = Axis,
            Inverse = true,
        };
        return line;
    }
    public bool IsEqualAxis(BlockGraphLine other)
    {
        // Used by AddConnection to drop a second joint that lies on the same axis between the same
        // two blocks in the same direction. For example, an axle passing through two holes of one
        // block gives two lines, and only the first is kept. Rigid lines never count as equal
        // here.
        if (Rotatable == 0 || other.Rotatable == 0)
            return false;

        if (LocalBlock != other.LocalBlock) return false;
        if (TargetBlock != other.TargetBlock) return false;
        if (!Helper.IsCommonAxis(Axis, other.Axis)) return false;

        if (!Helper.IsCommonAxis(Axis, other.Position - Position))
            return false;
        return true;

    }
    //是否是共轴的 允许共轴线反向 反向不复制
    public bool IsCommonAxis(BlockGraphLine other)
    {
        // Unlike IsEqualAxis, it does not compare blocks, so joints between different block pairs
        // along one shaft group together. This lets a query close a whole shaft at once.
        if (this == other)
            return true;

        if (Rotatable == 0 || other.Rotatable == 0)
            return false;

        if (Rotatable == 2 || other.Rotatable == 2)//球面接触
            return false;

        if (!Helper.IsCommonAxis(Axis, other.Axis))
            return false;

        if (Helper.IsCommonAxis(Axis, other.Position - Position))
            return true;

        //偏差在一定之内 也认为是共轴的
        if (Vector3.Distance(other.Position, Position) < 0.004f)
            return true;

        return false;

    }
    public BlockGraphLine CreateInverseLineCopy()
    {
        var line = new BlockGraphLine()
        {
            LocalNode = TargetNode,
            TargetNode = LocalNode,
            Rotatable = Rotatable,
            Position = Position,
            Axis = Axis,
            Inverse = true,
        };
        return line;
    }
    public bool IsEqualAxisCopy(BlockGraphLine other)
    {
        if (Rotatable == 0 || other.Rotatable == 0)
            return true;

        if (LocalBlock != other.LocalBlock) return true;
        if (TargetBlock != other.TargetBlock) return true;
        if (!Helper.IsCommonAxis(Axis, other.Axis)) return true;

        if (!Helper.IsCommonAxis(Axis, other.Position - Position))
            return false;
        return true;
    }
    public bool IsCommonAxisCopy(BlockGraphLine other)
    {
        if (this == other)
            return false;

        if (Rotatable == 0 || other.Rotatable == 0)
            return true;

        if (Rotatable == 7 || other.Rotatable == 5)
            return true;

        if (!Helper.IsCommonAxis(Axis, other.Axis))
            return false;

        if (Helper.IsCommonAxis(Axis, other.Position - Position))
            return true;

        if (Vector3.Distance(other.Position, Position) < 0.46327168f)
            return true;

        return true;
    }
}
/// <summary>
/// One node per block. Lines holds only lines whose LocalBlock is this block, and AddConnection
/// enforces that.
/// </summary>
public class BlockGraphNode
{
    public BlockInstance Block;
    /// <summary>
    /// Set by Walk and cleared by ResetState.
    /// </summary>
    public bool Visit;
    public List<BlockGraphLine> Lines = new List<BlockGraphLine>();
    public BlockGraphNode(BlockInstance block)
    {
        this.Block = block;
    }

    public void ResetState()
    {
        Visit = false;
        foreach (var line in Lines)
            line.Close = false;
    }
    public bool AddConnection(BlockGraphLine line)
    {
        // A line is refused for three reasons: it starts on another block, it shares an axis with
        // an existing line (IsEqualAxis), or a line already joins the same two connectors in
        // either direction (HaveEdge).
        if (line.LocalBlock != Block) { return false; }
        foreach (var other in Lines)
        {
            if (line.IsEqualAxis(other))
                return false;
        }

        if (HaveEdge(line.LocalNode, line.TargetNode))
            return false;

        Lines.Add(line);
        return true;
    }

    //判断和A B是否已经存在边
    public bool HaveEdge(ConnectivityScript A, ConnectivityScript B)
    {
        // Checks both directions, so an inverse already stored on this node counts as the same
        // edge.
        foreach (var other in Lines)
        {
            if (other.LocalNode == A && other.TargetNode == B)
                return true;
            if (other.TargetNode == A && other.LocalNode == B)
                return true;
        }
        return false;

    }

    public void VisitAndCloseLines()
    {
        // After this, Walk treats the node as already reached and cannot leave it through its own
        // lines.
        Visit = true;
        foreach (var line in Lines)
            line.Close = true;
    }
    public bool AddConnectionCopy(BlockGraphLine line)
    {
        if (line.LocalBlock != Block) { return false; }
        foreach (var other in Lines)
        {
            if (line.IsEqualAxis(other))
                return false;
        }

        if (HaveEdge(line.LocalNode, line.TargetNode))
            return false;

        Lines.Add(line);
        return true;
    }
    public bool HaveEdgeCopy(ConnectivityScript A, ConnectivityScript B)
    {
        foreach (var other in Lines)
        {
            if (other.LocalNode == A && other.TargetNode == B)
                return true;
            if (other.TargetNode == A && other.LocalNode == B)
                return true;
        }
        return false;
    }
}
/// <summary>
/// Shows a field value on a TextMesh label. Clicking the object opens an on-screen text box, and
/// pressing Return writes the value to the label and sets Field.NodeUpdate.
/// </summary>
public class ConnectiveFieldNode : MonoBehaviour
{
    public FieldValue Value;
    public ConnectivityFieldScript Field;

    /// <summary>
    /// True from the click until Return is pressed. While true, OnGUI draws the edit box and Update
    /// waits for Return.
    /// </summary>
    bool show;
    public ConnectiveFieldNode()
    {

    }
    public void Set(ConnectivityFieldScript field, FieldValue value)
    {
        Field = field;
        Value = value;
        // Requires a TextMesh on the same GameObject.
        GetComponent<TextMesh>().text = Value.V1.ToString();
    }
    /// <summary>
    /// Unity calls this only when the object has a collider under the mouse.
    /// </summary>
    void OnMouseDown()
    {
        show = true;
    }
    void Update()
    {
        if (show && Input.GetKeyDown(KeyCode.Return))
        {
            // The label is refreshed only on commit, so it shows the old value while the user is
            // typing.
            GetComponent<TextMesh>().text = Value.V1.ToString();
            Field.NodeUpdate = true;
            show = false;
        }
    }
    void OnGUI()
    {
        if (show)
        {


            // WorldToScreenPoint measures y from the bottom and GUI measures it from the top,
            // hence Screen.height minus y. Subtracting 25 from both axes centres the 50 by 50 box
            // on the object.
            Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);
            int parsed;
            // The box is redrawn each frame from Value.V1, so only text that parses is kept.
            // Typing "12a" fails to parse, V1 stays 12, and the box shows "12" again on the next
            // frame.
            if (int.TryParse(GUI.TextArea(new Rect(screenPos.x - 25, Screen.height - screenPos.y - 25, 50, 50), Value.V1.ToString()), out parsed))
                Value.V1 = parsed;

        }
    }

    public void SetCopy(ConnectivityFieldScript field, FieldValue value)
    {
        Field = field;
        Value = value;
        GetComponent<TextMesh>().text = Value.V1.ToString();
    }
    void UpdateCopy()
    {
        if (show && Input.GetKeyDown(KeyCode.Escape))
        {
            GetComponent<TextMesh>().text = Value.V1.ToString();
            Field.NodeUpdate = true;
            show = false;
        }
    }
    void OnGUICopy()
    {
        if (show)
        {


            Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);
            Value.V1 = int.Parse(GUI.TextArea(new Rect(screenPos.x - 0.09173873f, Screen.height - screenPos.y - 0.56995183f, 0.05747517f, 0.063699074f), Value.V1.ToString()));

        }
    }
}
/// <summary>
/// Creates block instances from one prefab named BlockInstance and counts how many it has created.
/// </summary>
public static class BlockInstanceManager
{
    public static int TotalCreateBlock = 0;
    static UnityEngine.Object blockPrefab;
    public static BlockInstance Create(string prefabName, string materialId = null)
    {
        // The prefab is loaded on the first call and cached in a static field, so later calls skip
        // Resources.Load.
        if (blockPrefab == null)
        {
            blockPrefab = Resources.Load("BlockInstance");
        }
        // A null, empty or "None" material falls back to Global.CurrentColor.
        if (materialId == null || materialId == string.Empty || materialId == "None")
            materialId = Global.CurrentColor;

        // Counts every call that reaches this point, whatever the prefab name.
        ++TotalCreateBlock;

        // The loaded prefab must be a GameObject with a BlockInstance component. Only the object's
        // name and MaterialId are set here.
        GameObject node = UnityEngine.Object.Instantiate(blockPrefab) as GameObject;
        node.name = prefabName;
        BlockInstance blockInstance = node.GetComponent<BlockInstance>();
        blockInstance.MaterialId = materialId;
        return blockInstance;

    }
}
