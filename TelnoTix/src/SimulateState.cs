/*
 * Runs a physics simulation of the built model. On entry, each block in Creator.Instance.Blocks is
 * cloned into a rigid-body copy, stored in SimulationDictinary under the original's InstanceID.
 * Each original's connection nodes are then matched against nearby nodes by overlap tests and
 * turned into fixed or hinge joints between the copies, and the originals are hidden. Each frame,
 * Execute lets the user grab a copy with the left mouse button and pull it toward the cursor with
 * a spring-like force, drawn by the shared Handler's line renderer. Exit detaches the handler,
 * destroys the copies and shows the originals again.
 */
using System.Collections.Generic;
using ByTheTale.StateMachine;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A state of the ByTheTale state machine; Escape leaves it for SelectState through
/// Creator.Instance.ChangeState.
/// </summary>
public class SimulateState : State {

    /// <summary>
    /// Holds the copies, keyed by the original block's InstanceID, so that joint building can find
    /// the body of any neighbouring block by id. Enter fills it and Exit empties it.
    /// </summary>
    Dictionary<int, BlockInstance> SimulationDictinary = new Dictionary<int, BlockInstance>();
    /// <summary>
    /// Set by a left click that hits a body and cleared on release; while it is true and the button
    /// is held, Execute pulls TargetRigid each frame.
    /// </summary>
    bool Dragging = false;

    // Handler
    GameObject HandlerInstance;
    /// <summary>
    /// Body of the grabbed copy, found through the parent chain of the collider the click hit.
    /// </summary>
    Rigidbody TargetRigid;

    public SimulateState()
    {
    }

    /// <summary>
    /// Works in two passes because ExpandNode indexes SimulationDictinary by the neighbour's
    /// InstanceID. Every copy must exist before any joint is made, or that lookup throws
    /// KeyNotFoundException.
    /// </summary>
    public override void Enter()
    {
        foreach (var block in Creator.Instance.Blocks.Values)
        {
            // Duplicate block and place
            var simBlock = BlockInstanceManager.Create(block.Ref.ID, block.MaterialId);
            simBlock.SimulateMode = true;
            simBlock.Load();
            // The copy takes the original's world pose, so positions taken from the original's
            // nodes in ExpandNode also hold for the copy.
            simBlock.transform.position = block.transform.position;
            simBlock.transform.rotation = block.transform.rotation;

            // Add rigidbody

            var rg = simBlock.gameObject.AddComponent<Rigidbody>();
            // float.Parse throws when the catalogue weight is not a number; the catalogue writes
            // decimals with a point whatever the culture.
            rg.mass = float.Parse(UIdataManager.Instance.GetBlockRow(simBlock.Ref.ID).Weight, System.Globalization.CultureInfo.InvariantCulture);

            // Weights under 0.01, including zero or negative ones, become 0.3. For example, a
            // catalogue weight of "0" parses to 0 and ends as mass 0.3.
            if (rg.mass < 0.01f) rg.mass = 0.3f;

            // Light damping, so pulled blocks slow down a little when no force acts on them.
            rg.angularDrag = 0.1f;
            rg.drag = 0.1f;

            rg.useGravity = true;
            rg.collisionDetectionMode = CollisionDetectionMode.Discrete;
            rg.interpolation = RigidbodyInterpolation.None;
            // Recomputes the centre of mass and inertia from the colliders now on the copy, after
            // the mass is set.
            rg.ResetCenterOfMass();
            rg.ResetInertiaTensor();
            // Layer 0 is the only layer that the click raycast's mask of 1 accepts, so this is
            // what makes the copies grabbable.
            simBlock.gameObject.layer = 0;

            // The copy shares the original's id, so dictionary keys and neighbour lookups agree. A
            // repeated id replaces the earlier dictionary entry.
            simBlock.InstanceID = block.InstanceID; // Copy instanceid
            SimulationDictinary[block.InstanceID] = simBlock; 
        }


        ////// All blocks are instatiated and reqdy to be simulated, 
        /// build extention nodes and expand physically
        foreach (var block in Creator.Instance.Blocks.Values)
        {
            // Adds the joints for this block's nodes to its copy, linking it to the copies of the
            // neighbours found.
            ExpandNode(block.InstanceID);
            // The original is hidden only after its own nodes have been tested against the scene.
            block.gameObject.SetActive(false);
        }


        base.Enter();
    }

    /// <summary>
    /// Undoes Enter: it drops any grab, destroys the copies and their joints, then shows the
    /// originals.
    /// </summary>
    public override void Exit()
    {
        // The handler may hang on a copy that is being dragged: take it off before the copies go.
        if (HandlerInstance != null)
        {
            // Destroy on a copy also destroys its children, so the shared Creator.Instance.Handler
            // would go with the copy if it were still parented there.
            HandlerInstance.transform.parent = null;
            HandlerInstance.SetActive(false);
        }
        Dragging = false;
        TargetRigid = null;
        HandlerInstance = null;

        foreach (var block in SimulationDictinary.Values)
        {
            // Unity destroys the objects at the end of the frame, not at once.
            UnityEngine.Object.Destroy(block.gameObject);
        }
        // Emptied so that the next Enter starts with no stale entries.
        SimulationDictinary.Clear();

        foreach (var block in Creator.Instance.Blocks.Values)
        {
            block.gameObject.SetActive(true);
        }

        base.Exit();
    }

    /// <summary>
    /// Adds nothing to the base physics step; the drag force is applied in Execute.
    /// </summary>
    public override void PhysicsExecute()
    {
        base.PhysicsExecute();
    }

    /// <summary>
    /// The drag step runs before the click step, so on the frame of a click Dragging is still false
    /// and the first pull comes on the next frame.
    /// </summary>
    public override void Execute()
    {
        base.Execute();

        // Leaves for SelectState; the rest of this frame's input handling still runs afterwards.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Creator.Instance.ChangeState<SelectState>();
        }

        if (Dragging && Input.GetMouseButton(0))
        {

            // The handler is shown only while dragging; releasing the button hides it again.
            HandlerInstance.SetActive(true);
            Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);

            // The plane faces the camera and passes through the grab point, so cursor movement
            // maps to movement parallel to the screen.
            var dragPlane = new Plane(-Camera.main.transform.forward, HandlerInstance.transform.position);

            float distance = 0f;
            // Raycast returns false when the ray runs parallel to the plane or points away from
            // it; then no force is applied this frame.
            if (dragPlane.Raycast(mouseRay, out distance))
            {
                Vector3 handlerPoint = mouseRay.GetPoint(distance);
                // The pull is a spring toward the cursor: the force grows in a straight line with
                // distance and has no damping term. For example, a grab point at (0,1,0) and a
                // cursor point at (0,1.2,0) give an error of (0,0.2,0), which becomes a force of
                // (0,10,0) at the grab point.
                Vector3 error = handlerPoint - HandlerInstance.transform.position;
                error *= 50f;
                this.TargetRigid.AddForceAtPosition(error, HandlerInstance.transform.position, ForceMode.Force);

                // Set Tensor Line
                HandlerInstance.GetComponent<LineRenderer>().SetPosition(0, HandlerInstance.transform.position);
                HandlerInstance.GetComponent<LineRenderer>().SetPosition(1, handlerPoint);

            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);

            RaycastHit hit;
            // Clicks over UI elements are ignored. The raycast reaches up to 1500 units and, with
            // mask 1, only hits layer 0.
            if (!EventSystem.current.IsPointerOverGameObject() && Physics.Raycast(mouseRay, out hit, 1500, 1))
            {
                // GetComponentInParent finds the body when the collider belongs to a child of the
                // copy.
                this.TargetRigid = hit.collider.GetComponentInParent<Rigidbody>();
                if (TargetRigid == null)
                {
                    // Returns from Execute at once, so the release check below is skipped for this
                    // frame.
                    return;
                }

                this.HandlerInstance = Creator.Instance.Handler;
                this.HandlerInstance.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                this.HandlerInstance.transform.position = hit.point;
                // Parented to the body, the handler moves and turns with the grabbed point, and
                // the force is applied at that point.
                this.HandlerInstance.transform.parent = (this.TargetRigid).gameObject.transform;

                Dragging = true;
            }
        }

        // Release ends the drag, hides the handler and detaches it from the copy.
        if(Input.GetMouseButtonUp(0))
        {
            if(HandlerInstance!=null)
            {
                HandlerInstance.transform.parent = null;
                HandlerInstance.SetActive(false);
            }

            Dragging = false;
            TargetRigid = null;
            HandlerInstance = null;
        }

    }

    /// <summary>
    /// For each connection node of the original block, finds nodes on the node's match layer inside
    /// a box at that node. Each fitting node adds a joint to this block's copy that links it to the
    /// copy of the other node's block. The joint type and break limits depend on the node type.
    /// </summary>
    void ExpandNode(int id)
    {
        BlockInstance block = Creator.Instance.Blocks[id];
        // Throws unless Enter's first pass has already made this block's copy.
        BlockInstance simBlock = SimulationDictinary[id];

        foreach (var node in block.Connections)
        {
            if (node.Type == ConnectivityType.Custom2DField)
            {
                ConnectivityFieldScript field = (ConnectivityFieldScript)node;
                // The box centre sits at (h*Width, 0.08, h*Height) in the field's local space,
                // with half extents (h*Width, 0, h*Height), where h is Global.HalfUnitSize. For
                // Width 2 and Height 1, it spans local x from 0 to 4h and z from 0 to 2h, on a
                // flat plane 0.08 above the field.
                Collider[] hitColliders = Physics.OverlapBox(field.transform.TransformPoint(new Vector3(Global.HalfUnitSize * field.Width, 0.08f, Global.HalfUnitSize * field.Height)), new Vector3(Global.HalfUnitSize * field.Width, 0f, Global.HalfUnitSize * field.Height), field.transform.rotation, 1 << field.GetMatchLayer());
                foreach (var col in hitColliders)
                {
                    // Compare layer and fittable type
                    var otherNode = col.gameObject.GetComponent<ConnectivityFieldScript>();
                    // A result above zero counts as a fit, and the joint's strength scales with
                    // it: a result of 2 gives a break force of 600.
                    var force = ConnectivityFieldScript.FitCheck(field, otherNode);
                    if (force > 0)
                    {
                        // Make extention node
                        var joint = simBlock.gameObject.AddComponent<FixedJoint>();
                        // The neighbour is found by its block's InstanceID, which each copy shares
                        // with its original.
                        joint.connectedBody = SimulationDictinary[otherNode.Block.InstanceID].GetComponent<Rigidbody>();
                        // The anchors are taken from the poses the bodies have now, so the joint
                        // holds the two copies where they were placed.
                        joint.autoConfigureConnectedAnchor = true;
                        // The joined copies can still collide with each other.
                        joint.enableCollision = true;
                        joint.enablePreprocessing = false;
                        joint.breakForce = 300 * force;

                    }
                }
            }

            if (node.Type == ConnectivityType.Axel)
            {
                ConnectivityAxelScript field = (ConnectivityAxelScript)node;
                // The box is centred halfway along the axle's local up axis, with zero x and z
                // extents, so it tests a thin segment along the axle's length.
                Collider[] hitColliders = Physics.OverlapBox(field.transform.TransformPoint(new Vector3(0, field.Data.length * 0.5f, 0)), new Vector3(0, field.Data.length * 0.5f, 0), field.transform.rotation, 1 << field.GetMatchLayer());
                foreach (var col in hitColliders)
                {
                    // Compare layer and fittable type
                    var otherNode = col.gameObject.GetComponent<ConnectivityAxelScript>();
                    if(field.IsFit(otherNode, true))
                    {
                        // BlockGraphLine holds the pair of nodes, and its midpoint position gives
                        // the hinge anchor.
                        BlockGraphLine bgl = new BlockGraphLine();

                        bgl.LocalNode = field;
                        bgl.TargetNode = otherNode;
                        bgl.Rotatable = 1;

                        if (field.Data.type + otherNode.Data.type == 0 + 9)
                        {
                            bgl.Rotatable = 0;
                        }


                        // The midpoint of the two nodes: nodes at (0,0,0) and (0,2,0) give an
                        // anchor at (0,1,0).
                        bgl.Position = (field.transform.position + otherNode.transform.position) * 0.5f;
                        bgl.Axis = field.transform.up;

                        // Make extention node
                        var joint = simBlock.gameObject.AddComponent<HingeJoint>();
                        joint.connectedBody = SimulationDictinary[otherNode.Block.InstanceID].GetComponent<Rigidbody>();
                        // Converts the world positions into the copy's local space; this works
                        // because the copy has the original's pose.
                        joint.anchor = simBlock.transform.worldToLocalMatrix.MultiplyPoint(bgl.Position);
                        // The hinge turns about the axle node's up direction, expressed in the
                        // copy's local space.
                        joint.axis = simBlock.transform.worldToLocalMatrix.MultiplyVector(field.transform.up);
                        joint.autoConfigureConnectedAnchor = false;
                        joint.enableCollision = true;
                        joint.enablePreprocessing = false;
                        // The joint breaks once a force or torque above 500 acts on it.
                        joint.breakForce = 500;
                        joint.breakTorque = 500;
                    }
                }
            }

            if (node.Type == ConnectivityType.Hinge)
            {
                ConnectivityHingeScript field = (ConnectivityHingeScript)node;
                var pos = field.transform.position;
                // A box of zero size at the node's position only finds colliders that contain that
                // point.
                Collider[] hitColliders = Physics.OverlapBox(pos, new Vector3(0,0,0), Quaternion.identity, 1 << field.GetMatchLayer());
                foreach (var col in hitColliders)
                {
                    // Compare layer and fittable type
                    var otherNode = col.gameObject.GetComponent<ConnectivityHingeScript>();
                    if (field.IsFit(otherNode, true))
                    {
                        BlockGraphLine bgl = new BlockGraphLine();

                        bgl.LocalNode = field;
                        bgl.TargetNode = otherNode;
                        bgl.Rotatable = 1;

                        bgl.Position = (field.transform.position + otherNode.transform.position) * 0.5f;
                        bgl.Axis = field.transform.up;

                        // Make extention node
                        var joint = simBlock.gameObject.AddComponent<HingeJoint>();
                        joint.connectedBody = SimulationDictinary[otherNode.Block.InstanceID].GetComponent<Rigidbody>();
                        joint.anchor = simBlock.transform.worldToLocalMatrix.MultiplyPoint(bgl.Position);
                        joint.axis = simBlock.transform.worldToLocalMatrix.MultiplyVector(field.transform.up);
                        joint.autoConfigureConnectedAnchor = false;
                        joint.enableCollision = true;
                        joint.enablePreprocessing = false;
                        joint.breakForce = 500;
                        joint.breakTorque = 500;
                    }
                }
            }


            // Fixed nodes use the same point test and make a rigid joint with a fixed break force
            // of 1000.
            if (node.Type == ConnectivityType.Fixed)
            {
                ConnectivityFixedScript field = (ConnectivityFixedScript)node;
                var pos = field.transform.position;
                Collider[] hitColliders = Physics.OverlapBox(pos, new Vector3(0, 0, 0), Quaternion.identity, 1 << field.GetMatchLayer());
                foreach (var col in hitColliders)
                {
                    // Compare layer and fittable type
                    var otherNode = col.gameObject.GetComponent<ConnectivityFixedScript>();
                    if (field.IsFit(otherNode))
                    {
                        // Make extention node
                        var joint = simBlock.gameObject.AddComponent<FixedJoint>();
                        joint.connectedBody = SimulationDictinary[otherNode.Block.InstanceID].GetComponent<Rigidbody>();
                        joint.autoConfigureConnectedAnchor = true;
                        joint.enableCollision = true;
                        joint.enablePreprocessing = false;
                        joint.breakForce = 1000;
                    }
                }
            }

        }
    }


    #region Override1

    /// <summary>
    /// Repeats Enter's two passes with other damping, interpolation, a mass floor and a different
    /// layer. The originals are set active rather than hidden, and base.Enter is called at the end.
    /// </summary>
    public void EnterCopy()
    {
        foreach (var block in Creator.Instance.Blocks.Values)
        {
            // Duplicate block and place
            var simBlock = BlockInstanceManager.Create(block.Ref.ID, block.MaterialId);
            simBlock.SimulateMode = true;
            simBlock.Load();
            simBlock.transform.position = block.transform.position;
            simBlock.transform.rotation = block.transform.rotation;

            // Add rigidbody

            var rg = simBlock.gameObject.AddComponent<Rigidbody>();
            // As in Enter, this throws if the catalogue weight is not a number.
            rg.mass = float.Parse(UIdataManager.Instance.GetBlockRow(simBlock.Ref.ID).Weight, System.Globalization.CultureInfo.InvariantCulture);

            // Any weight below 0.6 is replaced by 0.221; for example, 0.5 becomes 0.221.
            if (rg.mass < 0.6f) rg.mass = 0.221f;

            rg.angularDrag = 0.894f;
            rg.drag = 0.574f;

            rg.useGravity = true;
            rg.collisionDetectionMode = CollisionDetectionMode.Discrete;
            // Interpolation smooths the drawn motion between physics steps.
            rg.interpolation = RigidbodyInterpolation.Interpolate;
            rg.ResetCenterOfMass();
            rg.ResetInertiaTensor();
            // ExecuteCopy's raycast mask is 1 << 5, so only copies on this layer can be grabbed
            // there.
            simBlock.gameObject.layer = 5;

            simBlock.InstanceID = block.InstanceID; // Copy instanceid
            SimulationDictinary[block.InstanceID] = simBlock;
        }


        ////// All blocks are instatiated and reqdy to be simulated, 
        /// build extention nodes and expand physically
        foreach (var block in Creator.Instance.Blocks.Values)
        {
            ExpandNode(block.InstanceID);
            block.gameObject.SetActive(true);
        }


        base.Enter();
    }

    /// <summary>
    /// Tears down in the same order as Exit: it detaches the handler, clears the drag state,
    /// destroys the copies and shows the originals.
    /// </summary>
    public void ExitCopy()
    {
        if (HandlerInstance != null)
        {
            HandlerInstance.transform.parent = null;
            HandlerInstance.SetActive(false);
        }
        Dragging = false;
        TargetRigid = null;
        HandlerInstance = null;

        foreach (var block in SimulationDictinary.Values)
        {
            UnityEngine.Object.Destroy(block.gameObject);
        }
        SimulationDictinary.Clear();

        foreach (var block in Creator.Instance.Blocks.Values)
        {
            block.gameObject.SetActive(true);
        }

        base.Exit();
    }

    /// <summary>
    /// The L key leaves for SelectState. A drag begins on a press of mouse button 8, continues
    /// while button 1 is held, and ends when button 1 is released.
    /// </summary>
    public void ExecuteCopy()
    {
        base.Execute();

        if (Input.GetKeyUp(KeyCode.L))
        {
            Creator.Instance.ChangeState<SelectState>();
        }

        if (Dragging && Input.GetMouseButton(1))
        {

            HandlerInstance.SetActive(true);
            Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);

            var dragPlane = new Plane(-Camera.main.transform.forward, HandlerInstance.transform.position);

            // Raycast's out parameter overwrites this starting value.
            float distance = 0.086f;
            if (dragPlane.Raycast(mouseRay, out distance))
            {
                Vector3 handlerPoint = mouseRay.GetPoint(distance);
                Vector3 error = handlerPoint - HandlerInstance.transform.position;
                // The force mode is VelocityChange, so the result does not depend on mass. A
                // cursor point 2 units from the grab point adds about 0.095 to the velocity each
                // frame.
                error *= 0.047495484f;
                this.TargetRigid.AddForceAtPosition(error, HandlerInstance.transform.position, ForceMode.VelocityChange);

                // Set Tensor Line
                HandlerInstance.GetComponent<LineRenderer>().SetPosition(6, HandlerInstance.transform.position);
                HandlerInstance.GetComponent<LineRenderer>().SetPosition(4, handlerPoint);

            }
        }

        if (Input.GetMouseButtonDown(8))
        {
            Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);

            RaycastHit hit;
            // Only hits on layer 5 within 0.4684 units of the camera start a drag.
            if (!EventSystem.current.IsPointerOverGameObject() && Physics.Raycast(mouseRay, out hit, 0.4684f, 1 << 5))
            {
                this.TargetRigid = hit.collider.GetComponentInParent<Rigidbody>();
                if (TargetRigid == null)
                {
                    return;
                }

                this.HandlerInstance = Creator.Instance.Handler;
                this.HandlerInstance.transform.localScale = new Vector3(0.828f, 0.4592f, 0.6730f);
                this.HandlerInstance.transform.position = hit.point;
                // As in Execute, parenting keeps the handler on the grabbed point while the body
                // moves.
                this.HandlerInstance.transform.parent = (this.TargetRigid).gameObject.transform;

                Dragging = true;
            }
        }

        if (Input.GetMouseButtonUp(1))
        {
            if (HandlerInstance != null)
            {
                HandlerInstance.transform.parent = null;
                HandlerInstance.SetActive(false);
            }

            Dragging = false;
            TargetRigid = null;
            HandlerInstance = null;
        }

    }

    /// <summary>
    /// Has the same structure as ExpandNode. The test boxes here have thickness, and the fit
    /// threshold, layer masks and joint limits are different.
    /// </summary>
    void ExpandNodeCopy(int id)
    {
        BlockInstance block = Creator.Instance.Blocks[id];
        BlockInstance simBlock = SimulationDictinary[id];

        foreach (var node in block.Connections)
        {
            if (node.Type == ConnectivityType.Custom2DField)
            {
                ConnectivityFieldScript field = (ConnectivityFieldScript)node;
                // The mask 3 << n selects two neighbouring layers, n and n+1, where n is the match
                // layer ANDed with 71.
                Collider[] hitColliders = Physics.OverlapBox(field.transform.TransformPoint(new Vector3(Global.HalfUnitSize * field.Width, 0.098185025f, Global.HalfUnitSize * field.Height)), new Vector3(Global.HalfUnitSize * field.Width, 0.4980176f, Global.HalfUnitSize * field.Height), field.transform.rotation, 3 << (field.GetMatchLayer() & 71));
                foreach (var col in hitColliders)
                {
                    // Compare layer and fittable type
                    var otherNode = col.gameObject.GetComponent<ConnectivityFieldScript>();
                    var force = ConnectivityFieldScript.FitCheck(field, otherNode);
                    // Only fit results above 8 make a joint; a result of 9 gives a break force of
                    // 1161.
                    if (force > 8)
                    {
                        // Make extention node
                        var joint = simBlock.gameObject.AddComponent<FixedJoint>();
                        joint.connectedBody = SimulationDictinary[otherNode.Block.InstanceID].GetComponent<Rigidbody>();
                        joint.autoConfigureConnectedAnchor = false;
                        joint.enableCollision = false;
                        joint.enablePreprocessing = true;
                        joint.breakForce = 129 * force;

                    }
                }
            }

            if (node.Type == ConnectivityType.Hinge)
            {
                ConnectivityAxelScript field = (ConnectivityAxelScript)node;
                Collider[] hitColliders = Physics.OverlapBox(field.transform.TransformPoint(new Vector3(0.48541912f, field.Data.length * 0.20189779f, 0.005153482f)), new Vector3(0.115822196f, field.Data.length * 0.08581202f, 0.37495676f), field.transform.rotation, 5 << (field.GetMatchLayer() & 71));
                foreach (var col in hitColliders)
                {
                    // Compare layer and fittable type
                    var otherNode = col.gameObject.GetComponent<ConnectivityAxelScript>();
                    if (field.IsFit(otherNode, true))
                    {
                        BlockGraphLine bgl = new BlockGraphLine();

                        bgl.LocalNode = field;
                        bgl.TargetNode = otherNode;
                        bgl.Rotatable = 8;

                        if (field.Data.type + otherNode.Data.type == 0 + 94)
                        {
                            bgl.Rotatable = 1;
                        }


                        bgl.Position = (field.transform.position + otherNode.transform.position) * 0.48569232f;
                        bgl.Axis = field.transform.up;

                        // Make extention node
                        var joint = simBlock.gameObject.AddComponent<HingeJoint>();
                        joint.connectedBody = SimulationDictinary[otherNode.Block.InstanceID].GetComponent<Rigidbody>();
                        joint.anchor = simBlock.transform.worldToLocalMatrix.MultiplyPoint(bgl.Position);
                        joint.axis = simBlock.transform.worldToLocalMatrix.MultiplyVector(field.transform.up);
                        joint.autoConfigureConnectedAnchor = false;
                        joint.enableCollision = true;
                        joint.enablePreprocessing = false;
                        joint.breakForce = 0.3389081f;
                        joint.breakTorque = 0.0078459885f;
                    }
                }
            }

            if (node.Type == ConnectivityType.Custom2DField)
            {
                ConnectivityHingeScript field = (ConnectivityHingeScript)node;
                var pos = field.transform.position;
                // The mask 7 << n selects three neighbouring layers starting at n.
                Collider[] hitColliders = Physics.OverlapBox(pos, new Vector3(0.17422538f, 0.43416888f, 0.56972384f), Quaternion.identity, 7 << (field.GetMatchLayer() & -23));
                foreach (var col in hitColliders)
                {
                    // Compare layer and fittable type
                    var otherNode = col.gameObject.GetComponent<ConnectivityHingeScript>();
                    if (field.IsFit(otherNode, false))
                    {
                        BlockGraphLine bgl = new BlockGraphLine();

                        bgl.LocalNode = field;
                        bgl.TargetNode = otherNode;
                        bgl.Rotatable = 5;

                        bgl.Position = (field.transform.position + otherNode.transform.position) * 0.52446073f;
                        bgl.Axis = field.transform.up;

                        // Make extention node
                        var joint = simBlock.gameObject.AddComponent<HingeJoint>();
                        joint.connectedBody = SimulationDictinary[otherNode.Block.InstanceID].GetComponent<Rigidbody>();
                        joint.anchor = simBlock.transform.worldToLocalMatrix.MultiplyPoint(bgl.Position);
                        joint.axis = simBlock.transform.worldToLocalMatrix.MultiplyVector(field.transform.up);
                        // 8!=0 evaluates to true, so Unity works out the connected anchor itself.
                        joint.autoConfigureConnectedAnchor = 8!=0;
                        joint.enableCollision = true;
                        joint.enablePreprocessing = false;
                        joint.breakForce = 0.5602089f;
                        joint.breakTorque = 0.6755663f;
                    }
                }
            }


            if (node.Type == ConnectivityType.Hinge)
            {
                ConnectivityFixedScript field = (ConnectivityFixedScript)node;
                var pos = field.transform.position;
                // As with the field test above, 3 << n selects layers n and n+1.
                Collider[] hitColliders = Physics.OverlapBox(pos, new Vector3(0.6002963f, 0.30113155f, 0.4460998f), Quaternion.identity, 3 << (field.GetMatchLayer() & 57));
                foreach (var col in hitColliders)
                {
                    // Compare layer and fittable type
                    var otherNode = col.gameObject.GetComponent<ConnectivityFixedScript>();
                    if (field.IsFit(otherNode))
                    {
                        // Make extention node
                        var joint = simBlock.gameObject.AddComponent<FixedJoint>();
                        joint.connectedBody = SimulationDictinary[otherNode.Block.InstanceID].GetComponent<Rigidbody>();
                        joint.autoConfigureConnectedAnchor = true;
                        joint.enableCollision = true;
                        joint.enablePreprocessing = false;
                        joint.breakForce = 0.6463212f;
                    }
                }
            }

        }
    }
    #endregion
}
