/// <summary>
/// 日志主题
/// </summary>
public enum LogTopic
{
    SystemInfo,
}
