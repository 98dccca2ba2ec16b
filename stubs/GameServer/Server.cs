// Game server stand-in (a plain stand-in for the game's servers): a small HTTP server on 127.0.0.1.
// The WWW stand-in swaps the scheme and host of every game address for this server's, so requests
// are told apart by path: content (language files, decks, XP table, blank bundles and pictures) and
// the web API under .../index.php/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>The game's servers on this machine: <c>string url = server.Start(); ... server.Stop();</c></summary>
    public partial class Server
    {
        private HttpListener _listener;
        private Thread _thread;

        public Server()
        {
            DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GameServer", "Data");
            _routes = Routes();
        }

        /// <summary>Folder of the content files (Lang/, Cards/, xp.json); by default GameServer/Data beside this assembly.</summary>
        public string DataFolder { get; }

        /// <summary>Address to put in GAME_SERVER, e.g. http://127.0.0.1:5080; set by Start.</summary>
        public string BaseUrl { get; private set; }

        public Store Store { get; } = new Store();

        /// <summary>Paths asked for, in order (path and query as received).</summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary>Path endings answered 404 (for a test of a failed download).</summary>
        public List<string> Missing { get; } = new List<string>();

        /// <summary>Version answered for every deck and for the XP table; change it to make the game download again.</summary>
        public string ContentVersion { get; set; } = "1";

        /// <summary>The server's clock (UTC); tests may move it on.</summary>
        public Func<DateTime> Now { get; set; } = () => DateTime.UtcNow;

        public int LifeSeconds { get; set; } = 1800;
        public int TurnSeconds { get; set; } = 86400;
        public int ChooseTerritorySeconds { get; set; } = 120;

        /// <summary>How long an unstarted room waits for its invited players.</summary>
        public int RoomSeconds { get; set; } = 86400;

        /// <summary>Starts listening; port 0 picks a free port. Returns the base address.</summary>
        public string Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "GameServer" };
            _thread.Start();
            return BaseUrl;
        }

        public void Stop()
        {
            _listener.Close();
            _thread.Join(2000);
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed by Stop
                }
                try
                {
                    Answer(context);
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return; // closed by Stop with a request in flight
                }
                catch (Exception e)
                {
                    Console.WriteLine("GameServer: " + context.Request.Url.PathAndQuery + ": " + e);
                    Send(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
            int api = path.IndexOf("index.php/", StringComparison.Ordinal);
            string route = api >= 0 ? path.Substring(api + "index.php/".Length).Trim('/') : path;

            lock (Store)
            {
                Requests.Add(request.Url.PathAndQuery);
                if (Missing.Any(m => route.EndsWith(m, StringComparison.Ordinal)))
                {
                    Send(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("missing: " + route));
                    return;
                }

                // Content: decks, XP table, language files, blank bundles and pictures.
                string[] parts = route.Split('/');
                if (parts[0] == "cards" && parts.Length == 3)
                {
                    if (parts[1].EndsWith("currentversion", StringComparison.Ordinal))
                    {
                        SendJson(context.Response, Version());
                    }
                    else
                    {
                        SendFile(context.Response, Path.Combine("Cards", parts[1] + "-" + parts[2] + ".json"), "application/json");
                    }
                    return;
                }
                if (route == "games/xpdatacurrentversion")
                {
                    SendJson(context.Response, Version());
                    return;
                }
                if (route == "games/xpdata")
                {
                    SendFile(context.Response, "xp.json", "application/json");
                    return;
                }
                if (route.StartsWith("resources/lang/", StringComparison.Ordinal))
                {
                    SendFile(context.Response, Path.Combine("Lang", parts[parts.Length - 1]), "text/xml; charset=utf-8");
                    return;
                }
                if (route.EndsWith(".unity3d", StringComparison.Ordinal) || route.EndsWith(".png", StringComparison.Ordinal)
                    || route.EndsWith(".jpg", StringComparison.Ordinal) || route.EndsWith("/picture", StringComparison.Ordinal))
                {
                    Send(context.Response, 200, "application/octet-stream", new byte[0]);
                    return;
                }

                // The web API; an address outside index.php (the external server) is matched by its end.
                Func<Call, JObject> handler;
                if (!_routes.TryGetValue(route, out handler))
                {
                    string key = _routes.Keys.FirstOrDefault(k => route.EndsWith("/" + k, StringComparison.OrdinalIgnoreCase));
                    handler = key != null ? _routes[key] : null;
                }
                if (handler == null)
                {
                    Send(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("no such path: " + route));
                    return;
                }
                Call call = new Call(request);
                string fbid = call["fbid"];
                if (call.Token != null && !string.IsNullOrEmpty(fbid) && (route == "users/login" || !Store.TokenUsers.ContainsKey(call.Token)))
                {
                    Store.TokenUsers[call.Token] = fbid;
                }
                SendJson(context.Response, new JObject { ["result"] = handler(call) });
            }
        }

        private JObject Version()
        {
            return new JObject { ["result"] = new JObject { ["code"] = 0, ["version"] = ContentVersion } };
        }

        private void SendFile(HttpListenerResponse response, string file, string contentType)
        {
            string full = Path.Combine(DataFolder, file);
            if (File.Exists(full))
            {
                Send(response, 200, contentType, File.ReadAllBytes(full));
            }
            else
            {
                Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("no such file: " + file));
            }
        }

        private static void SendJson(HttpListenerResponse response, JObject json)
        {
            // Non-ASCII is escaped: some callers read the bytes as ISO-8859-1.
            string text = JsonConvert.SerializeObject(json, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
            Send(response, 200, "application/json", Encoding.UTF8.GetBytes(text));
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>One API request: its form and query fields and its Token header.</summary>
        private sealed class Call
        {
            private readonly Dictionary<string, string> _fields = new Dictionary<string, string>();

            public Call(HttpListenerRequest request)
            {
                Token = request.Headers["Token"];
                Read(request.Url.Query.TrimStart('?'));
                if (request.HasEntityBody)
                {
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        Read(reader.ReadToEnd());
                    }
                }
            }

            public string Token { get; }

            /// <summary>A field's value, or null when absent.</summary>
            public string this[string name]
            {
                get
                {
                    string value;
                    return _fields.TryGetValue(name, out value) ? value : null;
                }
            }

            public IEnumerable<string> Names
            {
                get { return _fields.Keys; }
            }

            private void Read(string urlEncoded)
            {
                foreach (string pair in urlEncoded.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int equals = pair.IndexOf('=');
                    string name = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
                    _fields[name] = equals < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(equals + 1));
                }
            }
        }
    }
}
