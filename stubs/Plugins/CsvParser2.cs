// Stand-in for the CsvParser2 asset: RFC 4180 CSV text to rows of cells.
using System.Collections.Generic;
using System.Text;

public static class CsvParser2
{
    public static string[][] Parse(string text)
    {
        var rows = new List<string[]>();
        if (string.IsNullOrEmpty(text)) return rows.ToArray();
        var row = new List<string>();
        var cell = new StringBuilder();
        bool quoted = false;
        int i = 0;
        while (i < text.Length)
        {
            char c = text[i++];
            if (quoted)
            {
                if (c != '"') cell.Append(c);
                else if (i < text.Length && text[i] == '"') { cell.Append('"'); i++; }
                else quoted = false;
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { row.Add(cell.ToString()); cell.Clear(); }
            else if (c == '\r' || c == '\n')
            {
                if (c == '\r' && i < text.Length && text[i] == '\n') i++;
                row.Add(cell.ToString()); cell.Clear();
                rows.Add(row.ToArray()); row.Clear();
            }
            else cell.Append(c);
        }
        if (cell.Length > 0 || row.Count > 0 || quoted || text[text.Length - 1] == '"')
        {
            row.Add(cell.ToString());
            rows.Add(row.ToArray());
        }
        return rows.ToArray();
    }
}
