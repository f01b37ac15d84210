// Stand-in for UnityEngine.WWW and WWWForm (Unity 4 API): real HTTP with HttpClient, run to completion in the constructor;
// host names are mapped like a hosts file (STANDIN_HOSTS, WWW.hosts) and unmapped outside hosts are refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        /// <summary>Host name → base URL ("http://127.0.0.1:PORT"), filled by tests and the start program (not Unity API).
        /// Entries of the environment variable STANDIN_HOSTS ("host=url" separated by ',' or ';') are used as well.</summary>
        public static readonly Dictionary<string, string> hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Unity's WWW has no timeout, but here the whole request, with its redirects and body,
        /// fails with a timed-out error after this many milliseconds.
        /// </summary>
        public static int timeoutMilliseconds = 10000;

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = false })
        { Timeout = Timeout.InfiniteTimeSpan };

        public string url { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public string text { get { return bytes == null ? string.Empty : DecodeText(bytes); } }
        /// <summary>
        /// Always true because the constructor has already blocked until the response or a failure,
        /// whereas Unity's WWW loads in the background and only later reports done.
        /// </summary>
        public bool isDone { get { return true; } }
        public Dictionary<string, string> responseHeaders { get; private set; }

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data, form == null ? null : form.headers) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            bytes = new byte[0];
            responseHeaders = new Dictionary<string, string>();
            try { Run(url, postData, headers); }
            catch (Exception ex) { error = ex.Message; }
        }

        void Run(string address, byte[] postData, Dictionary<string, string> headers)
        {
            using (var cts = new CancellationTokenSource(timeoutMilliseconds))
            {
                for (int hop = 0; ; hop++)
                {
                    string target = MapUrl(address, out string refusal);
                    if (target == null) { error = refusal; return; }
                    var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
                    if (postData != null)
                    {
                        request.Content = new ByteArrayContent(postData);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                    }
                    if (headers != null)
                        foreach (var h in headers)
                        {
                            if (request.Headers.TryAddWithoutValidation(h.Key, h.Value) || request.Content == null) continue;
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    HttpResponseMessage response;
                    try { response = client.Send(request, cts.Token); }
                    catch (Exception ex) { error = Describe(ex, new Uri(target), cts.IsCancellationRequested); return; }
                    using (response)
                    {
                        int code = (int)response.StatusCode;
                        // Follow redirects by hand so that each hop goes through the host mapping again.
                        if (code >= 300 && code < 400 && response.Headers.Location != null && hop < 5)
                        {
                            address = new Uri(new Uri(address), response.Headers.Location).ToString();
                            if (code != 307 && code != 308) postData = null;
                            continue;
                        }
                        responseHeaders["STATUS"] = "HTTP/" + response.Version + " " + code + " " + response.ReasonPhrase;
                        foreach (var h in response.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        foreach (var h in response.Content.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        try
                        {
                            var body = new MemoryStream();
                            using (Stream s = response.Content.ReadAsStream(cts.Token)) s.CopyTo(body);
                            bytes = body.ToArray();
                        }
                        catch (Exception ex) { error = Describe(ex, new Uri(target), cts.IsCancellationRequested); return; }
                        if (code < 200 || code > 299) error = code + " " + response.ReasonPhrase;
                        return;
                    }
                }
            }
        }

        /// <summary>The URL the request really goes to, or null (with the error text) when the host may not be reached.</summary>
        public static string MapUrl(string address, out string refusal)
        {
            refusal = null;
            if (!Uri.TryCreate(address, UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                refusal = "Malformed URL: " + address;
                return null;
            }
            string host = uri.Host;
            string mapped = null;
            lock (hosts) hosts.TryGetValue(host, out mapped);
            if (mapped == null) mapped = FromEnvironment(host);
            if (mapped != null)
            {
                if (!Uri.TryCreate(mapped.Trim(), UriKind.Absolute, out Uri b)) { refusal = "Malformed host mapping for " + host + ": " + mapped; return null; }
                return b.Scheme + "://" + b.Authority + b.AbsolutePath.TrimEnd('/') + uri.PathAndQuery;
            }
            // Unity looks up any host, but here a host that is neither mapped nor loopback is
            // refused without a network call, with a resolve error as its text.
            if (uri.IsLoopback) return uri.ToString();
            refusal = "Could not resolve host: " + host;
            return null;
        }

        static string FromEnvironment(string host)
        {
            string env = Environment.GetEnvironmentVariable("STANDIN_HOSTS");
            if (string.IsNullOrEmpty(env)) return null;
            foreach (string entry in env.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq > 0 && string.Equals(entry.Substring(0, eq).Trim(), host, StringComparison.OrdinalIgnoreCase))
                    return entry.Substring(eq + 1).Trim();
            }
            return null;
        }

        static string Describe(Exception ex, Uri target, bool cancelled)
        {
            if (cancelled || ex is TimeoutException) return "Operation timed out after " + timeoutMilliseconds + " milliseconds";
            for (Exception e = ex; e != null; e = e.InnerException)
                if (e is SocketException se)
                {
                    switch (se.SocketErrorCode)
                    {
                        case SocketError.ConnectionRefused: return "Failed to connect to " + target.Host + " port " + target.Port + ": Connection refused";
                        case SocketError.HostNotFound:
                        case SocketError.NoData:
                        case SocketError.TryAgain: return "Could not resolve host: " + target.Host;
                        case SocketError.TimedOut: return "Connection timed out";
                        case SocketError.ConnectionReset: return "Connection reset by peer";
                    }
                    return se.Message;
                }
            return ex.InnerException != null ? ex.InnerException.Message : ex.Message;
        }

        static string DecodeText(byte[] data)
        {
            int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(data, skip, data.Length - skip);
        }

        /// <summary>
        /// Does nothing here, whereas Unity's Dispose frees the request and aborts one still
        /// running.
        /// </summary>
        public void Dispose() { }

        public static string UnEscapeURL(string s) { return s == null ? null : WebUtility.UrlDecode(s); }
    }

    public class WWWForm
    {
        readonly StringBuilder body = new StringBuilder();

        public Dictionary<string, string> headers { get; private set; }
        public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }

        public WWWForm()
        {
            headers = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
        }

        public void AddField(string fieldName, string value)
        {
            if (body.Length > 0) body.Append('&');
            body.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value ?? string.Empty));
        }
    }
}
