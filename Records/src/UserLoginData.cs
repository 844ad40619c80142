/// <summary>
/// Log entry that ties a user id and a time to a log type and a cursor string.
/// </summary>
public class UserLoginData
{
    public string userid = "";
    public WebLogType type = WebLogType.登录;
    public long time = 0;
    public string blockinstancecursor = "";
}

public enum WebLogType
{
    登录,
    离开,
}
