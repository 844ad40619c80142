/*
 * Version record holding a version number, a last forced update number, text and a list of file
 * entries, each marked with a change type.
 */
using System.Collections.Generic;

public class VersionData
{
    public string _id = "0";
    public int version = 0;
    public int lastforcedupdate = 0;
    public List<VersionFile> filelist = new List<VersionFile>();
    public string versiontext = "";
}

public class VersionFile
{
    public FileType type;
    public string file;
    public long lastwritetime;
    /// <summary>
    /// Defaults to -1, while VersionData.version defaults to 0.
    /// </summary>
    public int version = -1;
}

public enum FileType
{
    NULL,
    添加,
    修改,
    删除,
}
