// Stands in for the program's web server (the endpoints WebInterface, SendData and RenderPic call) and its time source
// (add_goods.php, the contest window): a console program on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace StandInServer
{
    /// <summary>
    /// Command line: Server [--port N] [--contest-start UNIX] [--contest-end UNIX] [--contest-minutes N]
    /// </summary>
    public sealed class Options
    {
        public int Port = 8080;
        public long ContestStart;
        public long ContestEnd;

        public const string Usage =
            "usage: Server [--port N] [--contest-start UNIX_SECONDS] [--contest-end UNIX_SECONDS] [--contest-minutes N]\n" +
            "  defaults: port 8080, contest start = server start, end = start + 120 minutes; accounts and log in memory";

        public static Options Parse(string[] args, long now)
        {
            var o = new Options();
            long? start = null, end = null, minutes = null;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string Next()
                {
                    if (i + 1 >= args.Length) throw new ArgumentException("missing value after " + a);
                    return args[++i];
                }
                switch (a)
                {
                    case "--port": o.Port = int.Parse(Next()); break;
                    case "--contest-start": start = long.Parse(Next()); break;
                    case "--contest-end": end = long.Parse(Next()); break;
                    case "--contest-minutes": minutes = long.Parse(Next()); break;
                    default: throw new ArgumentException("unknown option " + a);
                }
            }
            if (o.Port < 1 || o.Port > 65535) throw new ArgumentException("--port must be 1..65535");
            o.ContestStart = start ?? now;
            o.ContestEnd = end ?? o.ContestStart + (minutes ?? 120) * 60;
            return o;
        }
    }

    public sealed class Job
    {
        public long Seq;
        public BuilderData Data = new BuilderData();
        public readonly List<string> Names = new List<string>();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public byte[] Picture;
    }

    public sealed class Server
    {
        public const string FilePrefix = "Assets/Resources/";

        readonly Options options;
        readonly object gate = new object();
        readonly Dictionary<string, UserData> users = new Dictionary<string, UserData>();
        readonly List<UserLoginData> log = new List<UserLoginData>();
        readonly Dictionary<string, Job> jobs = new Dictionary<string, Job>();
        readonly Dictionary<string, (Job job, string name)> served = new Dictionary<string, (Job, string)>();
        long seq;
        HttpListener listener;

        public Server(Options options)
        {
            this.options = options;
        }

        /// <summary>Who came (GetTime) and left (GameEnd), oldest first.</summary>
        public List<UserLoginData> Log()
        {
            lock (gate) return new List<UserLoginData>(log);
        }

        public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public void Run()
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + options.Port + "/");
            listener.Start();
            Console.WriteLine("server stand-in listening on http://127.0.0.1:" + options.Port + "/ (contest start=" +
                options.ContestStart + " end=" + options.ContestEnd + ")");
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { break; }
                Handle(ctx);
            }
            Console.WriteLine("server stand-in stopped");
        }

        public void Stop()
        {
            try { listener?.Stop(); } catch (Exception) { }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/');
            int status = 200;
            string note;
            byte[] body;
            string type = "text/plain; charset=utf-8";
            try
            {
                var form = Form.Read(req);
                lock (gate) note = Route(req.HttpMethod, path, form, out status, out body, ref type);
            }
            catch (Exception e)
            {
                status = 500;
                body = Encoding.UTF8.GetBytes("server error");
                note = e.GetType().Name + ": " + e.Message;
            }
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception e) { note += " (reply failed: " + e.Message + ")"; }
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + req.HttpMethod + " /" + path + req.Url.Query +
                " -> " + status + (string.IsNullOrEmpty(note) ? "" : " " + note));
        }

        static byte[] Text(string s) => Encoding.UTF8.GetBytes(s);

        string Route(string method, string path, Form form, out int status, out byte[] body, ref string type)
        {
            status = 200;
            bool post = method == "POST";
            bool get = method == "GET" || method == "HEAD";
            string[] posts = { "GetTime", "GameEnd", "UserLogin", "RegisterUser", "UpLoadData", "UpLoadPic" };
            string[] gets = { "GetDataState", "GetNeedRenderData", "add_goods.php" };
            if ((posts.Contains(path) && !post) || (gets.Contains(path) && !get))
            {
                status = 405;
                body = Text("method not allowed");
                return "";
            }
            switch (path)
            {
                case "GetTime": return GetTime(form, out body, ref type);
                case "GameEnd": return GameEnd(form, out body);
                case "UserLogin": return UserLogin(form, out body, ref type);
                case "RegisterUser": return RegisterUser(form, out body, ref type);
                case "UpLoadData": return UpLoadData(form, out status, out body);
                case "GetDataState": return GetDataState(form, out body);
                case "GetNeedRenderData": return GetNeedRenderData(out body, ref type);
                case "UpLoadPic": return UpLoadPic(form, out status, out body);
                case "add_goods.php": return ContestTime(form, out status, out body);
            }
            if (get && path.StartsWith(FilePrefix, StringComparison.Ordinal)
                && served.TryGetValue(path.Substring(FilePrefix.Length), out var file))
            {
                body = file.job.Files[file.name];
                type = "application/octet-stream";
                return body.Length + " bytes of job " + file.job.Data._id;
            }
            if (get && path.StartsWith("upload/", StringComparison.Ordinal) && path.EndsWith(".png", StringComparison.Ordinal)
                && jobs.TryGetValue(path.Substring(7, path.Length - 11), out var job) && job.Picture != null)
            {
                body = job.Picture;
                type = "image/png";
                return body.Length + " bytes";
            }
            status = 404;
            body = Text("not found");
            return "";
        }

        string GetTime(Form form, out byte[] body, ref string type)
        {
            string id = form.Text("_id");
            log.Add(new UserLoginData { userid = id, type = WebLogType.登录, time = Now() });
            var time = new BlockBoxTimeData
            {
                _id = id,
                starttime = options.ContestStart,
                endtime = options.ContestEnd,
                servertime = Now(),
            };
            body = Text(JsonConvert.SerializeObject(time));
            type = "application/json; charset=utf-8";
            return "device " + id;
        }

        // the time source: the contest window's start (act=start) or end (act=end), a plain number of Unix seconds
        string ContestTime(Form form, out int status, out byte[] body)
        {
            string act = form.Text("act");
            long? time = act == "start" ? options.ContestStart : act == "end" ? options.ContestEnd : null;
            status = time == null ? 400 : 200;
            body = Text(time?.ToString() ?? "act must be start or end");
            return "contest " + act;
        }

        string GameEnd(Form form, out byte[] body)
        {
            var entry = new UserLoginData
            {
                userid = form.Text("_id"),
                type = WebLogType.离开,
                time = Now(),
                blockinstancecursor = form.Text("blockinstancecursor"),
            };
            log.Add(entry);
            body = Text("0");
            return "device " + entry.userid + " left, cursor " + entry.blockinstancecursor;
        }

        string UserLogin(Form form, out byte[] body, ref string type)
        {
            string name = form.Text("username");
            if (name.Length == 0 || !users.TryGetValue(name, out var user) || user.password != form.Text("password"))
            {
                body = Text("1");
                return "refused " + name;
            }
            body = Text(JsonConvert.SerializeObject(user));
            type = "application/json; charset=utf-8";
            return "user " + name;
        }

        string RegisterUser(Form form, out byte[] body, ref string type)
        {
            string name = form.Text("username");
            if (name.Length == 0 || users.ContainsKey(name))
            {
                body = Text("1");
                return "refused " + name;
            }
            var user = new UserData
            {
                _id = name,
                password = form.Text("password"),
                featurelist = form.Text("feature").Split(',').Select(f => f.Trim()).Where(f => f.Length > 0).ToList(),
            };
            users[name] = user;
            body = Text(JsonConvert.SerializeObject(user));
            type = "application/json; charset=utf-8";
            return "new user " + name;
        }

        Job JobFor(string id)
        {
            if (!jobs.TryGetValue(id, out var job))
            {
                job = new Job { Seq = ++seq };
                job.Data._id = id;
                job.Data.picurl = "upload/" + id + ".png";
                jobs[id] = job;
            }
            return job;
        }

        string UpLoadData(Form form, out int status, out byte[] body)
        {
            string id = form.Text("_id");
            string name = form.Text("filename");
            byte[] data = form.Bytes("uploaddata");
            if (id.Length == 0 || name.Length == 0 || data == null
                || !int.TryParse(form.Text("filecount"), out int count) || count < 1)
            {
                status = 400;
                body = Text("1");
                return "bad upload (needs _id, filename, filecount >= 1, uploaddata)";
            }
            Job job = JobFor(id);
            if (!job.Files.ContainsKey(name))
            {
                job.Names.Add(name);
                string safe = ServedName(id, name);
                served[safe] = (job, name);
                job.Data.pathlist.Add(FilePrefix + safe);
            }
            job.Files[name] = data;
            job.Data.filecount = count;
            if (job.Data.state <= DataState.接收完成)
                job.Data.state = job.Files.Count >= count ? DataState.接收完成 : DataState.等待接收;
            status = 200;
            body = Text("0");
            return "job " + id + " file " + name + " " + data.Length + " bytes (" + job.Files.Count + "/" + count + ", " + job.Data.state + ")";
        }

        /// <summary>
        /// The job's folder and the file name, each one URL segment made of [A-Za-z0-9._-]: RenderPic strips
        /// "Assets/Resources" and writes the rest under its builder folder.
        /// </summary>
        static string ServedName(string id, string name)
        {
            static string Clean(string s) => new string(s.Select(c => c < 128 && (char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_') ? c : '_').ToArray());
            string n = Clean(name), i = Clean(id);
            if (n.StartsWith(".")) n = "_" + n;
            if (i.StartsWith(".")) i = "_" + i;
            return i + "/" + n;
        }

        string GetDataState(Form form, out byte[] body)
        {
            string id = form.Text("_id");
            string state = jobs.TryGetValue(id, out var job) ? job.Data.state.ToString() : DataState.NULL.ToString();
            body = Text(state);
            return "job " + id + " " + state;
        }

        string GetNeedRenderData(out byte[] body, ref string type)
        {
            var job = jobs.Values.Where(j => j.Data.state == DataState.接收完成).OrderBy(j => j.Seq).FirstOrDefault();
            if (job == null)
            {
                body = Text("1");
                return "no job waiting";
            }
            job.Data.state = DataState.正在出图;
            body = Text(JsonConvert.SerializeObject(job.Data));
            type = "application/json; charset=utf-8";
            return "job " + job.Data._id + " handed out (" + job.Data.pathlist.Count + " files)";
        }

        string UpLoadPic(Form form, out int status, out byte[] body)
        {
            string id = form.Text("_id");
            byte[] pic = form.Bytes("uploadpic");
            if (id.Length == 0 || pic == null)
            {
                status = 400;
                body = Text("1");
                return "bad picture upload (needs _id and uploadpic)";
            }
            Job job = JobFor(id);
            job.Picture = pic;
            job.Data.state = DataState.可以下载;
            status = 200;
            body = Text("0");
            return "job " + id + " picture " + pic.Length + " bytes (" + job.Data.state + ")";
        }

    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            if (args.Contains("--help") || args.Contains("-h"))
            {
                Console.WriteLine(Options.Usage);
                return 0;
            }
            Options options;
            try { options = Options.Parse(args, Server.Now()); }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Options.Usage);
                return 2;
            }
            var server = new Server(options);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; server.Stop(); };
            try { server.Run(); }
            catch (HttpListenerException e)
            {
                Console.Error.WriteLine("cannot listen on 127.0.0.1:" + options.Port + ": " + e.Message);
                return 1;
            }
            return 0;
        }
    }
}
