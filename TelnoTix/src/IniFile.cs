/*
 * Parses INI text into a map of sections to key/value maps, then Read and Write access it and Save
 * writes it back as text. Load throws away any earlier contents first. Comments and blank lines
 * are not kept, so saving a loaded file drops them.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// INI 文件：[section] 下的 key=value，按文件顺序保存
/// </summary>
public class IniFile
{
    private Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();

    public void Load(string path)
    {
        // Cleared first, so a missing file leaves the object empty instead of holding stale data.
        sections.Clear();
        if (!File.Exists(path))
        {
            return;
        }
        // Keys that appear before any header go to the empty-named section.
        string section = string.Empty;
        foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
        {
            string line = raw.Trim();
            // Only whole-line comments are skipped; a ';' after a value stays part of that value.
            if (line.Length == 0 || line[0] == ';' || line[0] == '#')
            {
                continue;
            }
            if (line[0] == '[' && line.EndsWith("]"))
            {
                section = line.Substring(1, line.Length - 2).Trim();
                continue;
            }
            int eq = line.IndexOf('=');
            // The test eq > 0 skips lines with no '=' and lines with an empty key. The split is at
            // the first '=', so "a=b=c" gives key a and value "b=c". A repeated key keeps the last
            // value.
            if (eq > 0)
            {
                Write(section, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
            }
        }
    }

    public void Save(string path)
    {
        StringBuilder sb = new StringBuilder();
        foreach (var section in sections)
        {
            // Lines end with CRLF; a section with no keys is still written as a header.
            sb.Append('[').Append(section.Key).Append("]\r\n");
            foreach (var pair in section.Value)
            {
                sb.Append(pair.Key).Append('=').Append(pair.Value).Append("\r\n");
            }
        }
        // Creates the parent folder, so the save works in a folder that does not exist yet.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        // UTF-8 without a byte-order mark.
        File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
    }

    /// <summary>
    /// 没有该键时返回 defaultValue
    /// </summary>
    public string Read(string section, string key, string defaultValue = "")
    {
        Dictionary<string, string> keys;
        string value;
        // A missing section and a missing key both return defaultValue.
        if (sections.TryGetValue(section, out keys) && keys.TryGetValue(key, out value))
        {
            return value;
        }
        return defaultValue;
    }

    public void Write(string section, string key, string value)
    {
        Dictionary<string, string> keys;
        if (!sections.TryGetValue(section, out keys))
        {
            keys = new Dictionary<string, string>();
            sections.Add(section, keys);
        }
        // The indexer replaces an existing value instead of throwing.
        keys[key] = value;
    }
}
