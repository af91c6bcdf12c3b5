// Stand-in for the game's server (the real one is not part of the project): a small HTTP server on
// 127.0.0.1 that checks Request's signed form and answers shop, settings and purchase validation
// from the JSON files in its data folder (server.json, products.json, settings.json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

public class GameServer : IDisposable
{
    public class Entry
    {
        public string Path;
        public Dictionary<string, string> Fields;
        public int Code;
    }

    private readonly HttpListener listener;
    private readonly string dataDir;
    private readonly byte[] key;
    private readonly List<Entry> answered = new List<Entry>();

    /// <summary>
    /// The data folder copied next to the stubs assembly.
    /// </summary>
    public static string DefaultDataDir
    {
        get { return Path.Combine(Path.GetDirectoryName(typeof(GameServer).Assembly.Location), "GameServer", "data"); }
    }

    /// <summary>
    /// "http://127.0.0.1:PORT/"; requests are signed with this plus the secret.
    /// </summary>
    public string BaseUrl { get; private set; }

    /// <summary>
    /// The requests answered so far (path, decoded inner form fields, answer code), oldest first.
    /// </summary>
    public List<Entry> Requests
    {
        get { lock (answered) { return new List<Entry>(answered); } }
    }

    public int RequestCount
    {
        get { lock (answered) { return answered.Count; } }
    }

    private GameServer(HttpListener listener, string baseUrl, string dataDir)
    {
        this.listener = listener;
        this.dataDir = dataDir;
        BaseUrl = baseUrl;
        Hashtable config = (Hashtable)ReadJson("server.json");
        key = Encoding.UTF8.GetBytes(baseUrl + (string)config["secret"]);
    }

    public static GameServer Start(string dataDir)
    {
        for (int attempt = 0; ; attempt++)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string baseUrl = "http://127.0.0.1:" + port + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            try
            {
                listener.Start();
            }
            catch (HttpListenerException)
            {
                listener.Close();
                if (attempt < 10)
                {
                    continue;
                }
                throw;
            }

            GameServer server = new GameServer(listener, baseUrl, dataDir);
            Thread thread = new Thread(server.Serve) { IsBackground = true, Name = "GameServer" };
            thread.Start();
            return server;
        }
    }

    public void Dispose()
    {
        listener.Close();
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            try
            {
                Answer(listener.GetContext());
            }
            catch (Exception)
            {
                // Closed by Dispose, or the client went away.
            }
        }
    }

    private void Answer(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath.Trim('/');
        string body;
        using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }

        Dictionary<string, string> fields = new Dictionary<string, string>();
        Hashtable answer = new Hashtable();
        byte[] signed = Signed(ParseForm(body));
        if (signed == null)
        {
            answer["code"] = 401;
            answer["message"] = "bad signature";
        }
        else
        {
            fields = ParseForm(Encoding.UTF8.GetString(signed));
            answer["code"] = 200;
            switch (path)
            {
                case "shop":
                    answer["d"] = ReadJson("products.json");
                    answer["z"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    break;
                case "settings":
                    answer["d"] = ReadJson("settings.json");
                    break;
                case "shop/google/validate":
                    answer["code"] = 403;
                    answer["message"] = "purchase not verified";
                    break;
                default:
                    answer["code"] = 404;
                    answer["message"] = "unknown method " + path;
                    break;
            }
        }

        lock (answered)
        {
            answered.Add(new Entry { Path = path, Fields = fields, Code = (int)answer["code"] });
        }

        byte[] bytes = Encoding.UTF8.GetBytes(MiniJSON.jsonEncode(answer));
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    /// <summary>
    /// The bytes of the inner form ("sr") when "rs" is their HMAC-SHA256 under BaseUrl + secret; else null.
    /// </summary>
    private byte[] Signed(Dictionary<string, string> outer)
    {
        string sr;
        string rs;
        if (!outer.TryGetValue("sr", out sr) || !outer.TryGetValue("rs", out rs))
        {
            return null;
        }
        try
        {
            byte[] data = Convert.FromBase64String(sr);
            byte[] expected;
            using (HMACSHA256 hmac = new HMACSHA256(key))
            {
                expected = hmac.ComputeHash(data);
            }
            return CryptographicOperations.FixedTimeEquals(expected, Convert.FromBase64String(rs)) ? data : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }

    private static Dictionary<string, string> ParseForm(string form)
    {
        Dictionary<string, string> fields = new Dictionary<string, string>();
        foreach (string pair in form.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            fields[name] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
        return fields;
    }

    private object ReadJson(string file)
    {
        return MiniJSON.jsonDecode(File.ReadAllText(Path.Combine(dataDir, file)));
    }
}
