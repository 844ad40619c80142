// Stands in for the program's web server: reads the fields of a request (query string, url-encoded or multipart form, as WWWForm sends them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace StandInServer
{
    public sealed class Form
    {
        readonly Dictionary<string, byte[]> values = new Dictionary<string, byte[]>();

        public string Text(string name) => values.TryGetValue(name, out var v) ? Encoding.UTF8.GetString(v) : "";

        public byte[] Bytes(string name) => values.TryGetValue(name, out var v) ? v : null;

        public static Form Read(HttpListenerRequest req)
        {
            var form = new Form();
            byte[] body;
            using (var ms = new MemoryStream())
            {
                if (req.HasEntityBody) req.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string contentType = req.ContentType ?? "";
            if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                form.ReadMultipart(body, Parameter(contentType, "boundary"));
            else if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                form.ReadQuery(Encoding.ASCII.GetString(body), false);
            // Query-string fields come after the body's and do not replace them.
            form.ReadQuery(req.Url.Query.TrimStart('?'), true);
            return form;
        }

        void ReadQuery(string query, bool keepExisting)
        {
            foreach (string pair in query.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
                if (keepExisting && values.ContainsKey(name)) continue;
                values[name] = Encoding.UTF8.GetBytes(value);
            }
        }

        static string Parameter(string header, string key)
        {
            foreach (string part in header.Split(';'))
            {
                string p = part.Trim();
                if (p.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                    return p.Substring(key.Length + 1).Trim('"');
            }
            return null;
        }

        void ReadMultipart(byte[] body, string boundary)
        {
            if (string.IsNullOrEmpty(boundary)) return;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] next = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            int pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                pos += delimiter.Length;
                if (pos + 1 < body.Length && body[pos] == '-' && body[pos + 1] == '-') return;
                if (pos + 1 < body.Length && body[pos] == '\r' && body[pos + 1] == '\n') pos += 2;
                int headersEnd = IndexOf(body, headerEnd, pos);
                if (headersEnd < 0) return;
                string headers = Encoding.UTF8.GetString(body, pos, headersEnd - pos);
                int start = headersEnd + headerEnd.Length;
                int end = IndexOf(body, next, start);
                if (end < 0) return;
                string name = null;
                foreach (string line in headers.Split("\r\n"))
                    if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                        name = Parameter(line.Substring(20), "name");
                if (name != null)
                {
                    var value = new byte[end - start];
                    Buffer.BlockCopy(body, start, value, 0, value.Length);
                    values[name] = value;
                }
                pos = end + 2;
            }
        }

        static int IndexOf(byte[] hay, byte[] needle, int from)
        {
            return from > hay.Length ? -1 : hay.AsSpan(from).IndexOf(needle) is int i && i >= 0 ? from + i : -1;
        }
    }
}
