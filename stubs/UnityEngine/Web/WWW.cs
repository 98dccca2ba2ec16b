// Stands in for UnityEngine.WWW.
// Working replacement: sends real HTTP on a background thread. The setting GAME_SERVER (for example
// http://127.0.0.1:5080) replaces the scheme and host of every address, path and query kept; without
// it every request fails at once, as on a phone with no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// A web request a coroutine can wait for. While a coroutine waits on one that is not done, its
    /// frame waits up to one frame step of real time for the answer, so game time and network time
    /// keep pace.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly ManualResetEventSlim _done = new ManualResetEventSlim(false);
        private byte[] _bytes = new byte[0];
        private string _error;
        private volatile float _progress;
        private AssetBundle _assetBundle;
        private volatile HttpWebRequest _request;

        public WWW(string url) : this(url, null, null)
        {
        }

        /// <summary>A POST of postData with these headers (a GET when postData is null).</summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            string server = Engine.Setting("GAME_SERVER", null);
            if (string.IsNullOrEmpty(server))
            {
                Finish(new byte[0], "Cannot resolve destination host");
                return;
            }
            Uri target;
            try
            {
                Uri serverUri = new Uri(server);
                target = new UriBuilder(new Uri(url)) { Scheme = serverUri.Scheme, Host = serverUri.Host, Port = serverUri.Port }.Uri;
            }
            catch (UriFormatException e)
            {
                Finish(new byte[0], e.Message);
                return;
            }
            var headerCopy = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
            byte[] body = postData == null ? null : (byte[])postData.Clone();
            ThreadPool.QueueUserWorkItem(_ => Send(target, body, headerCopy));
        }

        public override bool keepWaiting => !_done.Wait(TimeSpan.FromSeconds(Math.Max(0f, Engine.FrameStep)));

        public bool isDone => _done.IsSet;

        public float progress => _progress;

        /// <summary>Null on success; otherwise what went wrong ("404 Not Found" for an HTTP error status).</summary>
        public string error => isDone ? _error : null;

        public byte[] bytes => isDone ? _bytes : new byte[0];

        /// <summary>The body as UTF-8 text (a leading byte order mark dropped).</summary>
        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        /// <summary>A blank picture when the body arrived (the art is missing), else null.</summary>
        public Texture2D texture => isDone && _error == null ? new Texture2D() : null;

        /// <summary>A bundle of blank placeholders when the body arrived, else null.</summary>
        public AssetBundle assetBundle => isDone && _error == null ? _assetBundle : null;

        /// <summary>The bundle cache is not kept between runs: this downloads like any WWW.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        /// <summary>Stops a request still running; what has arrived stays readable.</summary>
        public void Dispose()
        {
            if (!isDone)
            {
                _request?.Abort();
            }
        }

        private void Send(Uri target, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = (HttpWebRequest)System.Net.WebRequest.Create(target);
                request.Method = postData == null ? "GET" : "POST";
                request.Timeout = 30000;
                request.ReadWriteTimeout = 30000;
                if (target.IsLoopback)
                {
                    request.Proxy = null;
                }
                foreach (KeyValuePair<string, string> header in headers)
                {
                    SetHeader(request, header.Key, header.Value);
                }
                _request = request;
                if (postData != null)
                {
                    request.ContentLength = postData.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(postData, 0, postData.Length);
                    }
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response is HttpWebResponse errorResponse)
                {
                    response = errorResponse;
                }
                using (response)
                {
                    Receive(response);
                }
            }
            catch (Exception e)
            {
                Finish(new byte[0], e.Message);
            }
        }

        private static void SetHeader(HttpWebRequest request, string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "content-type":
                    request.ContentType = value;
                    break;
                case "user-agent":
                    request.UserAgent = value;
                    break;
                case "accept":
                    request.Accept = value;
                    break;
                case "content-length":
                case "host":
                    break;
                default:
                    request.Headers[name] = value;
                    break;
            }
        }

        private void Receive(HttpWebResponse response)
        {
            long total = response.ContentLength;
            var body = new MemoryStream();
            using (Stream stream = response.GetResponseStream())
            {
                var buffer = new byte[16384];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    body.Write(buffer, 0, read);
                    if (total > 0)
                    {
                        _progress = Math.Min(0.99f, (float)body.Length / total);
                    }
                }
            }
            int status = (int)response.StatusCode;
            string error = status >= 200 && status < 300 ? null : status + " " + response.StatusDescription;
            if (error == null)
            {
                string path = response.ResponseUri.AbsolutePath;
                _assetBundle = new AssetBundle { name = path.Substring(path.LastIndexOf('/') + 1) };
            }
            Finish(body.ToArray(), error);
        }

        private void Finish(byte[] body, string error)
        {
            _bytes = body;
            _error = error;
            _progress = 1f;
            _done.Set();
        }
    }
}
