// Stand-in for the game's servers: a small HTTP/1.1 server on 127.0.0.1 (game service POSTs, web API GETs, static GM
// content) and the UDP event server, keeping everything in memory. Runs in-process (Start) or as a program (Main).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

public partial class StandInServer
{
    TcpListener listener;
    UdpClient udp;
    volatile bool running;

    public int Port { get; private set; }
    public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
    /// <summary>The bound UDP event-server port, or 0 when it could not be bound.</summary>
    public int UdpPort { get; private set; }
    /// <summary>Folder of the static content (G.4).</summary>
    public string ContentDir { get; set; }
    /// <summary>The game's Resources folder, read for json/gametypes-top.txt and the map files (G.2).</summary>
    public string ResourcesDir { get; set; }
    /// <summary>The last datagrams received by the UDP event server (ASCII), oldest first; lock it while reading.</summary>
    public List<string> Datagrams { get; } = new List<string>();
    public int MaxDatagrams { get; set; } = 200;

    public StandInServer()
    {
        ContentDir = FindFolder("content", Path.Combine(SourceDir(), "content"));
        ResourcesDir = Environment.GetEnvironmentVariable("STANDIN_RESOURCES")
                       ?? FindFolder("Resources", Path.GetFullPath(Path.Combine(SourceDir(), "..", "..", "src", "Resources")));
    }

    /// <summary>Starts the server on 127.0.0.1: httpPort 0 picks a free port; the UDP event server goes on udpPort
    /// (0 = a free port; when the port is taken it is logged and the server goes on without it).</summary>
    public static StandInServer Start(int httpPort = 0, int udpPort = 5555)
    {
        var server = new StandInServer();
        server.Run(httpPort, udpPort);
        return server;
    }

    public void Run(int httpPort, int udpPort)
    {
        listener = new TcpListener(IPAddress.Loopback, httpPort);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        running = true;
        new Thread(AcceptLoop) { IsBackground = true, Name = "StandInServer http" }.Start();
        try
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
            UdpPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            new Thread(UdpLoop) { IsBackground = true, Name = "StandInServer udp" }.Start();
        }
        catch (SocketException ex)
        {
            udp = null;
            Log("udp: cannot bind 127.0.0.1:" + udpPort + " (" + ex.Message + "); going on without the event server");
        }
    }

    public void Stop()
    {
        running = false;
        try { listener?.Stop(); } catch { }
        try { udp?.Close(); } catch { }
    }

    public static int Main(string[] args)
    {
        int port = 0, udpPort = 5555;
        var server = new StandInServer();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--udp-port": udpPort = int.Parse(args[i + 1]); break;
                case "--content": server.ContentDir = Path.GetFullPath(args[i + 1]); break;
                case "--resources": server.ResourcesDir = Path.GetFullPath(args[i + 1]); break;
                case "--web-api-key": server.WebApiKey = args[i + 1]; break;
                default: Console.Error.WriteLine("usage: Server [--port N] [--udp-port N] [--content DIR] [--resources DIR] [--web-api-key KEY]"); return 2;
            }
        }
        server.Run(port, udpPort);
        Console.WriteLine("listening on " + server.BaseUrl);
        Console.Out.Flush();
        Log("content " + server.ContentDir + ", resources " + server.ResourcesDir);
        // Ends when stdin closes; with stdin at /dev/null (a background job) it runs until killed.
        if (!StdinIsDevNull()) Console.In.ReadToEnd();
        else Thread.Sleep(Timeout.Infinite);
        server.Stop();
        return 0;
    }

    static bool StdinIsDevNull()
    {
        try { return new FileInfo("/proc/self/fd/0").LinkTarget == "/dev/null"; } catch { return false; }
    }

    static string SourceDir([CallerFilePath] string path = "") { return Path.GetDirectoryName(path); }

    static string FindFolder(string name, string fallback)
    {
        string exe = AppContext.BaseDirectory;
        foreach (string dir in new[] { Path.Combine(exe, name), Path.Combine(exe, "..", "..", "..", name) })
            if (Directory.Exists(dir)) return Path.GetFullPath(dir);
        return fallback;
    }

    internal static void Log(string line) { Console.Error.WriteLine("[server] " + line); }

    // ---- HTTP ----

    sealed class Request
    {
        public string Method, Path, Query = string.Empty;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];
    }

    sealed class Response
    {
        public int Code = 200;
        public string Type = "text/plain; charset=utf-8";
        public byte[] Body = new byte[0];
        public string Note = string.Empty;
        public Response(int code, string text, string type = null)
        {
            Code = code;
            Body = Encoding.UTF8.GetBytes(text ?? string.Empty);
            if (type != null) Type = type;
        }
    }

    void AcceptLoop()
    {
        while (running)
        {
            TcpClient client;
            try { client = listener.AcceptTcpClient(); } catch { break; }
            ThreadPool.QueueUserWorkItem(_ => Serve(client));
        }
    }

    void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 10000;
                Request req = ReadRequest(stream);
                if (req == null) return;
                Response res;
                try { res = Dispatch(req); }
                catch (Exception ex) { res = new Response(500, "500 Internal Server Error: " + ex.Message); }
                string head = "HTTP/1.1 " + res.Code + " " + Reason(res.Code) + "\r\nContent-Type: " + res.Type +
                              "\r\nContent-Length: " + res.Body.Length + "\r\nConnection: close\r\n\r\n";
                byte[] h = Encoding.ASCII.GetBytes(head);
                stream.Write(h, 0, h.Length);
                if (req.Method != "HEAD") stream.Write(res.Body, 0, res.Body.Length);
                Log(req.Method + " " + req.Path + (req.Query.Length > 0 ? "?" + Shorten(req.Query) : "") + " -> " + res.Code + res.Note);
            }
            catch (Exception ex) { Log("connection error: " + ex.Message); }
        }
    }

    static string Shorten(string s) { return s.Length > 120 ? s.Substring(0, 120) + "..." : s; }

    static Request ReadRequest(NetworkStream stream)
    {
        var buf = new List<byte>();
        int end = -1;
        while (end < 0)
        {
            int b = stream.ReadByte();
            if (b < 0) return null;
            buf.Add((byte)b);
            int n = buf.Count;
            if (n >= 4 && buf[n - 4] == '\r' && buf[n - 3] == '\n' && buf[n - 2] == '\r' && buf[n - 1] == '\n') end = n;
            if (n > 65536) return null;
        }
        string[] lines = Encoding.ASCII.GetString(buf.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
        string[] first = lines[0].Split(' ');
        if (first.Length < 2) return null;
        var req = new Request { Method = first[0].ToUpperInvariant() };
        string target = first[1];
        int q = target.IndexOf('?');
        req.Path = q < 0 ? target : target.Substring(0, q);
        if (q >= 0) req.Query = target.Substring(q + 1);
        for (int i = 1; i < lines.Length; i++)
        {
            int c = lines[i].IndexOf(':');
            if (c > 0) req.Headers[lines[i].Substring(0, c).Trim()] = lines[i].Substring(c + 1).Trim();
        }
        if (req.Headers.TryGetValue("Expect", out string expect) && expect.StartsWith("100", StringComparison.Ordinal))
        {
            byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
            stream.Write(cont, 0, cont.Length);
        }
        if (req.Headers.TryGetValue("Content-Length", out string lenText) && int.TryParse(lenText, out int len) && len > 0)
        {
            req.Body = new byte[len];
            int got = 0;
            while (got < len)
            {
                int r = stream.Read(req.Body, got, len - got);
                if (r <= 0) return null;
                got += r;
            }
        }
        return req;
    }

    static string Reason(int code)
    {
        switch (code)
        {
            case 200: return "OK";
            case 400: return "Bad Request";
            case 404: return "Not Found";
            case 405: return "Method Not Allowed";
            default: return code >= 500 ? "Internal Server Error" : "Status";
        }
    }

    /// <summary>Splits "a=1&b=2" (form or query) into decoded fields; a repeated name keeps its last value.</summary>
    internal static Dictionary<string, string> ParseFields(string text)
    {
        var fields = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (string pair in text.Split('&'))
        {
            if (pair.Length == 0) continue;
            int eq = pair.IndexOf('=');
            string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            fields[name] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
        return fields;
    }

    Response Dispatch(Request req)
    {
        if (req.Method == "POST")
        {
            var fields = ParseFields(req.Query);
            foreach (var f in ParseFields(Encoding.UTF8.GetString(req.Body))) fields[f.Key] = f.Value;
            string json = GameService(fields, out string note);
            return new Response(200, json, "application/json; charset=utf-8") { Note = note };
        }
        if (req.Method != "GET" && req.Method != "HEAD") return new Response(405, "405 Method Not Allowed");
        var query = ParseFields(req.Query);
        if (req.Path.EndsWith("/index.cfm", StringComparison.OrdinalIgnoreCase) &&
            query.TryGetValue("fuseaction", out string fuse) && fuse == "IncomingMessage")
        {
            string answer = WebApi(query, out int code, out string note);
            return new Response(code, answer) { Note = note };
        }
        return StaticFile(req.Path);
    }

    // ---- Static content (G.4) ----

    Response StaticFile(string urlPath)
    {
        string root = Path.GetFullPath(ContentDir);
        string relative = WebUtility.UrlDecode(urlPath).TrimStart('/');
        string file = Path.GetFullPath(Path.Combine(root, relative));
        bool inside = file.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        if (!inside || !File.Exists(file)) return new Response(404, "404 Not Found: " + urlPath + "\n");
        string type;
        switch (Path.GetExtension(file).ToLowerInvariant())
        {
            case ".html": case ".htm": type = "text/html; charset=utf-8"; break;
            case ".css": type = "text/css; charset=utf-8"; break;
            case ".json": type = "application/json; charset=utf-8"; break;
            case ".png": type = "image/png"; break;
            default: type = "text/plain; charset=utf-8"; break;
        }
        return new Response(200, string.Empty, type) { Body = File.ReadAllBytes(file) };
    }

    // ---- UDP event server (G.3) ----

    void UdpLoop()
    {
        var from = new IPEndPoint(IPAddress.Any, 0);
        while (running)
        {
            byte[] data;
            try { data = udp.Receive(ref from); }
            catch (ObjectDisposedException) { break; }
            catch { if (!running) break; continue; }
            string text = Encoding.ASCII.GetString(data);
            lock (Datagrams)
            {
                Datagrams.Add(text);
                if (Datagrams.Count > MaxDatagrams) Datagrams.RemoveAt(0);
            }
            Log("udp " + from + ": " + text);
        }
    }
}
