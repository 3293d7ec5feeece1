// Stand-in for the Unity engine: WWW, WWWForm and UnityWebRequest on System.Net (http_proxy is honoured);
// file:/// URLs read the local file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly StringBuilder body = new StringBuilder();
        public void AddField(string fieldName, string value)
        {
            if (body.Length > 0) body.Append('&');
            body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
        }
        public void AddField(string fieldName, int value) { AddField(fieldName, value.ToString()); }
        public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }
    }

    public class WWW : IDisposable
    {
        static WWW() { ServicePointManager.Expect100Continue = false; }

        readonly Task task;
        volatile HttpWebRequest request;
        long received, expected = -1;
        byte[] result;
        Texture2D tex;
        public string url { get; private set; }
        public string error { get; private set; }

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            task = Task.Factory.StartNew(() =>
            {
                try { result = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? File.ReadAllBytes(url.Substring(7).Replace('\\', '/')) : Fetch(postData, headers); }
                catch (Exception e) { error = e.Message; result = result ?? new byte[0]; }
            }, TaskCreationOptions.LongRunning);
        }

        byte[] Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            request = WebRequest.CreateHttp(url);
            request.Method = postData == null ? "GET" : "POST";
            if (headers != null)
                foreach (var h in headers)
                    if (h.Key == "Content-Type") request.ContentType = h.Value; else request.Headers[h.Key] = h.Value;
            if (postData != null)
            {
                if (request.ContentType == null) request.ContentType = "application/x-www-form-urlencoded";
                using (var s = request.GetRequestStream()) s.Write(postData, 0, postData.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
                error = (int)response.StatusCode + " " + response.StatusDescription;
            }
            using (response)
            using (var s = response.GetResponseStream())
            {
                expected = response.ContentLength;
                var ms = new MemoryStream();
                var buf = new byte[16384];
                int n;
                while ((n = s.Read(buf, 0, buf.Length)) > 0) { ms.Write(buf, 0, n); received += n; }
                return ms.ToArray();
            }
        }

        public bool isDone { get { return task.IsCompleted; } }
        public float progress { get { return isDone ? 1 : expected > 0 ? (float)received / expected : 0; } }
        public byte[] bytes { get { return isDone ? result : new byte[0]; } }
        /// <summary>
        /// Always decodes as UTF-8 and ignores any charset in the response's Content-Type, which
        /// Unity's WWW takes into account.
        /// </summary>
        public string text { get { return isDone ? Encoding.UTF8.GetString(result) : string.Empty; } }
        public Texture2D texture
        {
            get
            {
                // The first texture made is cached and returned on every later read, and null
                // comes back until the download ends; Unity's WWW makes a new Texture2D on each
                // read.
                if (tex == null && isDone) { tex = new Texture2D(8, 8); tex.LoadImage(result); }
                return tex;
            }
        }
        public void Dispose() { try { request?.Abort(); } catch (Exception) { } }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] data = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes => data;
    }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        byte[] body;
        Task task;
        public string url { get; private set; }
        public string method { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isDone { get { return task != null && task.IsCompleted; } }

        public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest { url = uri, method = "PUT", body = bodyData }; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest { url = uri, method = "GET" }; }
        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        /// <summary>
        /// A second call starts another fetch on the same object, whereas Unity throws because a
        /// request can be sent only once.
        /// </summary>
        public AsyncOperation Send()
        {
            task = Task.Factory.StartNew(() =>
            {
                try
                {
                    var request = WebRequest.CreateHttp(url);
                    request.Method = method;
                    foreach (var h in headers)
                        if (h.Key == "Content-Type") request.ContentType = h.Value; else request.Headers[h.Key] = h.Value;
                    if (body != null) using (var s = request.GetRequestStream()) s.Write(body, 0, body.Length);
                    HttpWebResponse response;
                    try { response = (HttpWebResponse)request.GetResponse(); }
                    catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; error = "HTTP/1.1 " + (int)response.StatusCode; }
                    using (response)
                    using (var ms = new MemoryStream())
                    {
                        responseCode = (int)response.StatusCode;
                        response.GetResponseStream().CopyTo(ms);
                        downloadHandler.data = ms.ToArray();
                    }
                }
                catch (Exception e) { error = e.Message; }
            }, TaskCreationOptions.LongRunning);
            return new AsyncOperation { task = task };
        }
        public AsyncOperation SendWebRequest() { return Send(); }
        /// <summary>
        /// Does nothing, so a request that is still running is not stopped; Unity's Dispose
        /// releases the request and its resources.
        /// </summary>
        public void Dispose() { }
    }
}
