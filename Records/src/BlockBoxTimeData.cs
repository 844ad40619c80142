/// <summary>
/// Record of an active flag plus start, end and server times, each defaulting to -1.
/// </summary>
public class BlockBoxTimeData
{
    public string _id = "0";
    public bool active = false;
    public long starttime = -1;
    public long endtime = -1;
    public long servertime = -1;
}
