/// <summary>
/// 工作方式：连上服务器为网络，否则为本地
/// </summary>
public enum WorkingType
{
    网络,
    本地,
}
