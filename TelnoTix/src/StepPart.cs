/*
 * Captures a snapshot of one placed block: its block reference ID, instance ID, world position and
 * rotation, and material.
 */
using UnityEngine;

public class StepPart
{
    public string BlockId;
    public int InstanceId;
    public Vector3 Position;
    public Quaternion Rotation;
    public string MaterialId;
    public string StepID;

    public StepPart()
    { }

    /// <summary>
    /// Init and InitCopy record the same five fields from the BlockInstance; neither sets StepID,
    /// which stays null until assigned elsewhere.
    /// </summary>
    public void Init(BlockInstance bI)
    {
        this.BlockId = bI.Ref.ID;
        this.InstanceId = bI.InstanceID;
        this.Position = bI.transform.position;
        this.Rotation = bI.transform.rotation;
        this.MaterialId = bI.MaterialId;
    }

    public void InitCopy(BlockInstance bI)
    {
        this.BlockId = bI.Ref.ID;
        this.InstanceId = bI.InstanceID;
        this.Position = bI.transform.position;
        this.Rotation = bI.transform.rotation;
        this.MaterialId = bI.MaterialId;
    }
}
