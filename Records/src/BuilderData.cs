/*
 * Record of an id, file count, picurl string, path list and a state value.
 */
using System.Collections.Generic;

public class BuilderData
{
    public string _id = "";
    public int filecount = 0;
    public string picurl = "";
    public List<string> pathlist = new List<string>();
    /// <summary>
    /// Starts at NULL, the enum's first and zero value.
    /// </summary>
    public DataState state = DataState.NULL;
}

public enum DataState
{
    NULL,
    等待接收,
    接收完成,
    正在出图,
    可以下载,
    完成,
    上传失败,
}
