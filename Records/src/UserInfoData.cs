/// <summary>
/// Record of a user's device, host address, processor, memory, operating system and graphics
/// details, all kept as strings that default to empty.
/// </summary>
public class UserInfoData
{
    public string _id = "";
    public string devicename = "";
    public string userhostaddress = "";
    public string processortype = "";
    public string systemmemorysize = "";
    public string operatingsystem = "";
    public string graphicsdevicename = "";
    public string graphicsdevicetype = "";
    public string graphicsmemorysize = "";
}
