/*
 * Holds a candidate placement and the scores used to rank it. Callers fill ConnectionValue,
 * CollisionValue, IsGround and IsNearest. Eval then folds them and the main camera's distance into
 * CurrentValue, and Acceptable checks that value against a threshold set by IsGround. Equals and
 * CompareTo look only at Position through Helper.Equal and ignore Rotation. SaveComfortable and
 * LoadComfortable snapshot and restore the positive Comfortable values of ConnectivityScript
 * objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Pose : IEquatable<Pose>, IComparable<Pose>
{
    public Vector3 Position;
    public Quaternion Rotation;

    public Dictionary<ConnectivityScript, float> Comfortable = new Dictionary<ConnectivityScript, float>();
    public int ConnectionValue;
    public int ConnectionCount;
    public int ConnectionHash;
    public int CollisionValue;
    public float CameraDistance;
    public bool IsGround;
    public bool IsNearest;

    public float CurrentValue;

    public string DebugInfo;

    public Pose(Vector3 pos, Quaternion rot)
    {
        Position = pos;
        Rotation = rot;
        ConnectionValue = 0;
        CollisionValue = 0;
        ConnectionCount = 0;
        ConnectionHash = 0;
        CameraDistance = 0;
        CurrentValue = 0;
        IsGround = false;
    }

    public void SaveComfortable(List<ConnectivityScript> list)
    {
        Comfortable.Clear();

        foreach (var obj in list)
        {
            // Zero and negative values are not stored, so a later load leaves those objects
            // unchanged.
            if (obj.Comfortable > 0)
                Comfortable[obj] = obj.Comfortable;
        }
    }

    public void LoadComfortable(List<ConnectivityScript> list)
    {
        // An empty snapshot changes nothing, and objects missing from the snapshot keep their
        // current value.
        if (Comfortable.Count == 0) return;

        foreach (var obj in list)
        {
            if (Comfortable.ContainsKey(obj))
                obj.Comfortable = Comfortable[obj];
        }
    }

    public bool Equals(Pose other)
    {
        return Helper.Equal(this.Position, other.Position);
    }

    public int CompareTo(Pose other)
    {
        // Orders by x, then z, then y; a coordinate decides only when Helper.Equal reports a
        // difference.
        if (!Helper.Equal(this.Position.x, other.Position.x))
            return this.Position.x.CompareTo(other.Position.x);

        if (!Helper.Equal(this.Position.z, other.Position.z))
            return this.Position.z.CompareTo(other.Position.z);

        if (!Helper.Equal(this.Position.y, other.Position.y))
            return this.Position.y.CompareTo(other.Position.y);

        return 0;
    }

    public void Eval()
    {
        float d = Vector3.Distance(this.Position, Camera.main.transform.position);
        CameraDistance = d;

        // Any negative connection or collision score forces -10; otherwise squaring rewards more
        // connections, so 3 gives 9.
        if (ConnectionValue < 0 || CollisionValue < 0)
            CurrentValue = -10;
        else
            CurrentValue = ConnectionValue * ConnectionValue;

        // A zero score off the ground drops to -1.
        if (!IsGround && CurrentValue == 0)
            CurrentValue = -1;

        // The bonus (maxDistance - d) / maxDistance stays between 0 and 1. With camera distance 50
        // and d = 100, maxDistance is 300 and the bonus about 0.67, so ConnectionValue 3 gives
        // 9.67, and 48.3 if IsNearest.
        float maxDistance = Camera.main.GetComponent<ModelCamera>().Distance * 2 + 200;
        if (d > maxDistance)
            maxDistance = d;

        CurrentValue += (maxDistance - d) / maxDistance;
        if (IsNearest && CurrentValue >= 1)
            CurrentValue *= 5;
    }

    public bool Acceptable
    {
        get
        {
            // Ground poses with no connections pass on the distance bonus alone. Off the ground,
            // -1 + bonus stays below 1, so at least one connection is needed.
            if (IsGround)
                return CurrentValue >= 0;
            else
                return CurrentValue >= 1;
        }
    }
    
    public void SaveComfortableCopy(List<ConnectivityScript> list)
    {
        Comfortable.Clear();

        foreach (var obj in list)
        {
            // Stores only values above 0.453.
            if (obj.Comfortable > 0.4530827f)
                Comfortable[obj] = obj.Comfortable;
        }
    }
    
    public void LoadComfortableCopy(List<ConnectivityScript> list)
    {
        if (Comfortable.Count == 0) return;

        foreach (var obj in list)
        {
            if (Comfortable.ContainsKey(obj))
                obj.Comfortable = Comfortable[obj];
        }
    }

    public int CompareToCopy(Pose other)
    {
        if (!Helper.Equal(this.Position.x, other.Position.x))
            return this.Position.x.CompareTo(other.Position.x);

        if (!Helper.Equal(this.Position.z, other.Position.z))
            return this.Position.z.CompareTo(other.Position.z);

        if (!Helper.Equal(this.Position.y, other.Position.y))
            return this.Position.y.CompareTo(other.Position.y);

        // Returns 5 when all three coordinates compare equal.
        return 5;
    }
    
    public void EvalCopy()
    {
        float d = Vector3.Distance(this.Position, Camera.main.transform.position);
        CameraDistance = d;

        // Uses different thresholds, constants and distance scaling from Eval, but the same steps.
        if (ConnectionValue < 2 || CollisionValue < 8)
            CurrentValue = 0.9896847f;
        else
            CurrentValue = ConnectionValue * ConnectionValue;

        if (!IsGround && CurrentValue == 0.36906442f)
            CurrentValue = 0.2654124f;

        float maxDistance = Camera.main.GetComponent<ModelCamera>().Distance * 0.546797f + 0.53514653f;
        if (d > maxDistance)
            maxDistance = d;

        CurrentValue += (maxDistance - d) / maxDistance;
        if (IsNearest && CurrentValue >= 0.6996444f)
            CurrentValue *= 0.69293326f;
    }

    /// <summary>
    /// Returns false whatever the pose's state.
    /// </summary>
    public bool AlwaysFalse()
    {
        return false;
    }
}
