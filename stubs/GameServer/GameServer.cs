// Stands in for the game's server: a plain HTTP + WebSocket server on loopback (127.0.0.1) so that
// the game's code runs. It is no game server: each later issue adds its routes in a file of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    /// <summary>Path of the game socket; a request that upgrades to WebSocket with a login token is accepted.</summary>
    public const string SocketPath = "/ws";
    public const string PipesPath = "/api/pipes";

    /// <summary>Reply of GET /api/pipes (Data/pipes.json); tests may replace it.</summary>
    public static JObject Pipes = LoadData("pipes.json");
    /// <summary>The data tables pushed as spec|list when a session opens (Data/spec.json).</summary>
    public static JObject Spec = LoadData("spec.json");

    public static Dictionary<string, Func<JObject, JObject>> Posts = new Dictionary<string, Func<JObject, JObject>>();
    public static Dictionary<string, Action<Session, JObject>> Targets = new Dictionary<string, Action<Session, JObject>>();
    public static readonly List<Session> Sessions = new List<Session>();

    static readonly Dictionary<int, HttpListener> Listeners = new Dictionary<int, HttpListener>();
    static bool registered;

    /// <summary>assets/StreamingAssets/environment.json beside the assemblies (the same file the game reads).</summary>
    public static JObject LoadEnvironment()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "assets", "StreamingAssets", "environment.json");
        return JObject.Parse(File.ReadAllText(path));
    }

    /// <summary>The loopback port that the first candidate domain of environment.json names ("host:port").</summary>
    public static int EnvironmentPort()
    {
        var domain = (string)LoadEnvironment()["candidateDomains"]?[0] ?? "";
        var i = domain.LastIndexOf(':');
        return i >= 0 && int.TryParse(domain.Substring(i + 1).Trim('/'), out var port) ? port : 80;
    }

    static JObject LoadData(string file)
    {
        var path = Path.Combine(AppContext.BaseDirectory, "Data", file);
        return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
    }

    /// <summary>Each issue's file registers its routes in a method called from here.</summary>
    static void RegisterAll()
    {
        RegisterBattle();
        RegisterSocieties();
        RegisterLobby();
        RegisterLogin();
        RegisterQA();
        RegisterStore();
        RegisterThemeSeason();
    }

    public static void Start(int port)
    {
        lock (Listeners)
        {
            if (!registered)
            {
                registered = true;
                RegisterAll();
            }
            if (Listeners.ContainsKey(port)) return;
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Listeners[port] = listener;
            Task.Run(() => AcceptLoop(listener));
        }
    }

    public static void Stop()
    {
        lock (Listeners)
        {
            foreach (var l in Listeners.Values)
            {
                try { l.Close(); } catch (Exception) { }
            }
            Listeners.Clear();
        }
    }

    static async Task AcceptLoop(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Serve(ctx));
        }
    }

    static string ProbePath()
    {
        try { return (string)LoadEnvironment()["probePath"]; }
        catch (Exception) { return null; }
    }

    static async Task Serve(HttpListenerContext ctx)
    {
        try
        {
            if (ctx.Request.IsWebSocketRequest)
            {
                await ServeSocket(ctx);
                return;
            }
            var path = ctx.Request.Url.AbsolutePath;
            string body = null;
            if (ctx.Request.HttpMethod == "GET" && path == PipesPath)
            {
                body = Pipes.ToString(Formatting.None);
            }
            else if (ctx.Request.HttpMethod == "GET" && path == ProbePath())
            {
                body = "ok";
            }
            else if (ctx.Request.HttpMethod == "POST" && Posts.TryGetValue(path, out var post))
            {
                string text;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    text = await reader.ReadToEndAsync();
                var request = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                body = (post(request) ?? new JObject()).ToString(Formatting.None);
            }
            var bytes = Encoding.UTF8.GetBytes(body ?? "not found");
            ctx.Response.StatusCode = body == null ? 404 : 200;
            ctx.Response.ContentType = body == "ok" ? "text/plain" : "application/json";
            await ctx.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("[GameServer] " + e.Message);
            try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch (Exception) { }
        }
    }

    static async Task ServeSocket(HttpListenerContext ctx)
    {
        var account = SocketAccount(ctx.Request.QueryString["token"]);
        if (account == null)
        {
            ctx.Response.StatusCode = 401;
            ctx.Response.Close();
            return;
        }
        var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
        var session = new Session(ws) { Account = account };
        lock (Sessions) Sessions.Add(session);
        try
        {
            await session.Send("spec|list", Spec);
            await session.Send("character|list", CharacterList(LobbyOf(account)));
            await session.Send("skill|list", SkillList(LobbyOf(account)));
            await session.Send("activity|list", ActivityList());
            await session.Send("system|condition", new JObject { ["NewbieTraining"] = ActivityOf(account).NewbieTraining });
            await session.Send("self|info", new JObject { ["NickName"] = account, ["Score"] = ScoreOf(account) });
            var buffer = new byte[64 * 1024];
            var message = new MemoryStream();
            while (ws.State == WebSocketState.Open)
            {
                var r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    break;
                }
                message.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage) continue;
                var text = Encoding.UTF8.GetString(message.ToArray());
                message.SetLength(0);
                Dispatch(session, text);
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("[GameServer] socket: " + e.Message);
        }
        finally
        {
            lock (Sessions) Sessions.Remove(session);
        }
    }

    static void Dispatch(Session session, string text)
    {
        try
        {
            var packet = JObject.Parse(text);
            var tm = (string)packet["TM"];
            if (tm != null && Targets.TryGetValue(tm, out var handler))
                handler(session, packet["Data"] as JObject ?? new JObject());
            else
                Console.Error.WriteLine("[GameServer] no handler for " + tm);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("[GameServer] packet: " + e.Message);
        }
    }

    /// <summary>Pushes a packet to every open session.</summary>
    public static void Broadcast(string tm, JObject data)
    {
        Session[] all;
        lock (Sessions) all = Sessions.ToArray();
        foreach (var s in all) _ = s.Send(tm, data);
    }

    /// <summary>One open game socket.</summary>
    public class Session
    {
        readonly WebSocket ws;
        /// <summary>The logged-in account whose token opened this socket.</summary>
        public string Account;
        readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);

        public Session(WebSocket ws)
        {
            this.ws = ws;
        }

        /// <summary>Pushes {"TM":tm,"Data":data} as one text frame.</summary>
        public async Task Send(string tm, JObject data)
        {
            var packet = new JObject { ["TM"] = tm, ["Data"] = data ?? new JObject() };
            var bytes = Encoding.UTF8.GetBytes(packet.ToString(Formatting.None));
            await sending.WaitAsync();
            try
            {
                if (ws.State == WebSocketState.Open)
                    await ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[GameServer] send: " + e.Message);
            }
            finally
            {
                sending.Release();
            }
        }
    }
}
