// Stand-in for the Unity engine (UnityEngine.Networking, WWWForm): real HTTP through one HttpClient, run in the background; a coroutine waiting on the request resumes on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string mime)> m_Fields = new List<(string, byte[], string, string)>();
        bool m_Binary;
        readonly string m_Boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 20);

        public void AddField(string fieldName, string value) => m_Fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_Binary = true;
            m_Fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }
        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = m_Binary ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded"
        };
        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                if (!m_Binary)
                {
                    W(string.Join("&", m_Fields.Select(f => WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(f.data)))));
                    return ms.ToArray();
                }
                foreach (var f in m_Fields)
                {
                    W("--" + m_Boundary + "\r\n");
                    if (f.fileName == null)
                        W("Content-Type: text/plain; charset=\"utf-8\"\r\nContent-Disposition: form-data; name=\"" + f.name + "\"\r\n\r\n");
                    else
                        W("Content-Type: " + f.mime + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.fileName + "\"\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    W("\r\n");
                }
                W("--" + m_Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        internal bool m_Done;
        public byte[] data => m_Data;
        public virtual string text => m_Data == null ? "" : Encoding.UTF8.GetString(m_Data);
        public bool isDone => m_Done;
        public void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;
        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable flag is ignored, and texture works the same either way.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && m_Data != null)
                {
                    var t = new Texture2D(2, 2);
                    if (t.LoadImage(m_Data)) m_Texture = t;
                }
                return m_Texture;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        public void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        internal override bool IsDoneNow => webRequest.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        /// <summary>
        /// Every request shares this client and its 60-second limit, so a request left with timeout
        /// 0 still fails after a minute; in Unity, 0 means no timeout.
        /// </summary>
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        internal static readonly Dictionary<string, string> s_HostAddresses = new Dictionary<string, string>();
        volatile bool m_Done;
        bool m_Sent;
        CancellationTokenSource m_Cancel;
        string m_Error;
        long m_ResponseCode;
        Result m_Result = Result.InProgress;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool isDone => m_Done;
        public bool isNetworkError => m_Done && m_Result == Result.ConnectionError;
        public bool isHttpError => m_Done && m_Result == Result.ProtocolError;
        public Result result => m_Done ? m_Result : Result.InProgress;
        public string error => m_Done ? m_Error : null;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Post(string uri, string postData)
        {
            var up = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var up = new UploadHandlerRaw(formData.data) { contentType = formData.headers["Content-Type"] };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }
        public static string EscapeURL(string s) => s == null ? null : Uri.EscapeDataString(s);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            m_Sent = true;
            m_Cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            var token = m_Cancel.Token;
            Task.Run(() => Run(token));
            return op;
        }

        async Task Run(CancellationToken token)
        {
            try
            {
                string target = url ?? "";
                if (!target.Contains("://")) target = "http://" + target;
                // a host that the host program points at another address (EngineLoop.MapHost): the same path and query there
                var uri = new Uri(target);
                if (s_HostAddresses.TryGetValue(uri.Host, out string address)) target = address.TrimEnd('/') + uri.PathAndQuery;
                using var req = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), target);
                if (uploadHandler?.data != null)
                {
                    req.Content = new ByteArrayContent(uploadHandler.data);
                    if (!string.IsNullOrEmpty(uploadHandler.contentType))
                        req.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                using var resp = await s_Client.SendAsync(req, token).ConfigureAwait(false);
                var body = await resp.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                m_ResponseCode = (long)resp.StatusCode;
                if (downloadHandler != null) downloadHandler.m_Data = body;
                if (m_ResponseCode >= 400)
                {
                    m_Result = Result.ProtocolError;
                    m_Error = "HTTP/1.1 " + m_ResponseCode + " " + (resp.ReasonPhrase ?? "");
                }
                else m_Result = Result.Success;
            }
            catch (OperationCanceledException)
            {
                m_Result = Result.ConnectionError;
                m_Error = "Request timeout";
            }
            catch (Exception ex)
            {
                m_Result = Result.ConnectionError;
                var se = ex as SocketException ?? ex.InnerException as SocketException;
                m_Error = se != null && (se.SocketErrorCode == SocketError.HostNotFound || se.SocketErrorCode == SocketError.TryAgain || se.SocketErrorCode == SocketError.NoData)
                    ? "Cannot resolve destination host"
                    : ex is UriFormatException || ex is NotSupportedException || ex is ArgumentException ? "Malformed URL" : "Cannot connect to destination host";
            }
            finally
            {
                if (downloadHandler != null) downloadHandler.m_Done = true;
                m_Done = true;
            }
        }

        /// <summary>
        /// Disposing does nothing here, so a request that was already sent keeps running; Unity's
        /// Dispose aborts a request in progress and releases its handlers.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        /// <summary>
        /// nonReadable is ignored, and the texture is built as in the one-argument overload; in
        /// Unity, true keeps the pixel data off the CPU side.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
    }
}
