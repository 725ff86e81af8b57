// Stands in for the game server's answer to the client's time request (system|time), which the memory HUD uses as its ping.
using System;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    static void RegisterQA()
    {
        Targets["system|time"] = (s, r) => _ = s.Send("system|time", new JObject { ["ServerTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
    }
}
