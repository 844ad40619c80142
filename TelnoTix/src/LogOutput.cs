/*
 * Writes one Unity debug log line built from a topic and a flat list of alternating keys and
 * values.
 */
using System.Text;
using UnityEngine;

/// <summary>
/// 结构化日志：一行 [主题] 键=值 键=值 ...，含空格的值加引号
/// </summary>
public static class LogOutput
{
    public static void Log(LogTopic topic, params string[] keyValuePairs)
    {
        StringBuilder line = new StringBuilder();
        line.Append('[').Append(topic.ToString()).Append(']');
        if (keyValuePairs != null)
        {
            // Steps by pairs; a key left over at the end is written as "key=" with no value.
            for (int i = 0; i < keyValuePairs.Length; i += 2)
            {
                line.Append(' ').Append(keyValuePairs[i]).Append('=');
                if (i + 1 < keyValuePairs.Length)
                {
                    // A null value is written as empty.
                    string value = keyValuePairs[i + 1] ?? string.Empty;
                    if (value.IndexOf(' ') >= 0 || value.IndexOf('"') >= 0)
                        line.Append('"').Append(value.Replace("\"", "\\\"")).Append('"');
                    else
                        line.Append(value);
                }
            }
        }
        Debug.Log(line.ToString());
    }
}
