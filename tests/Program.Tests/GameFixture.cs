using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProgramTests
{
    /// <summary>
    /// Boots the game once for all tests, as the Player does: the game server stand-in on the port that
    /// environment.json names, then the engine with the game assembly. Every call into the game runs on
    /// one engine thread, so the player loop and its continuations stay on the thread that booted it.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public static readonly Assembly Game = typeof(BaseService.BaseServiceInitializer).Assembly;
        public readonly string Domain = (string)GameServer.LoadEnvironment()["candidateDomains"][0];
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        public GameFixture()
        {
            var data = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            System.Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
            // Another Player or test run on this machine may hold the port for a while: wait for it.
            for (var end = DateTime.UtcNow.AddMinutes(3); ; Thread.Sleep(500))
            {
                try { GameServer.Start(GameServer.EnvironmentPort()); break; }
                catch (System.Net.HttpListenerException) when (DateTime.UtcNow < end) { }
            }
            // a matched table opens at once, without the match screen's time
            GameServer.MatchMs = 0;
            new Thread(() => { foreach (var a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true, Name = "engine" }.Start();
            Do(() => EngineHost.Boot(Game));
            // The start waits on real HTTP (domain probe, /api/pipes): tick until the last service is registered.
            Assert.True(RunUntil(() => Utility.Singleton.MonoSingleton<Utility.BaseServiceLocator>.Inst.TryGetService(out Utility.CanvasLoopLoading _), 20), "boot did not finish");
            Run(0.5f);
        }

        public void Dispose() => work.CompleteAdding();

        /// <summary>Runs f on the engine thread and returns its result.</summary>
        public T Do<T>(Func<T> f)
        {
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { result = f(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public void Do(Action a) => Do<object>(() => { a(); return null; });

        /// <summary>Game time at a fixed step of 1/60 s.</summary>
        public void Run(float seconds) => Do(() => EngineHost.RunFor(seconds));

        /// <summary>Ticks frames (with a short real pause each, for network replies) until cond holds.</summary>
        public bool RunUntil(Func<bool> cond, double realSeconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(realSeconds);
            while (DateTime.UtcNow < end)
            {
                if (Do(cond)) return true;
                Do(() => EngineHost.Tick(1f / 60f));
                Thread.Sleep(2);
            }
            return Do(cond);
        }

        public bool Tap(string path) => Do(() => EngineHost.Tap(path));

        /// <summary>
        /// Logs in as a guest (device login) through the game's own API, waits for the game socket to open and
        /// for the session's first pushes to be handled; returns the account.
        /// </summary>
        public string LoginAsGuest(string deviceId = null)
        {
            var account = "guest-" + (deviceId ?? Guid.NewGuid().ToString("N"));
            Do(() => Utility.DeviceLoginRequestEvent.Trigger(Utility.DeviceLoginRequestEventType.SendLogin, new Utility.DeviceLoginRequestData { DeviceID = account.Substring(6) }));
            Assert.True(RunUntil(() => Utility.WebSocketService.Inst.IsOpen && Utility.CacheData.Inst.SelfInfo?.NickName == account), "guest login did not open the socket");
            return account;
        }

        /// <summary>Quits any table (or room) and waits for the reply, which clears IsFriendFight; logs in first if no socket is open.</summary>
        public void LeaveTable()
        {
            if (!Do(() => Utility.WebSocketService.Inst.IsOpen)) LoginAsGuest();
            Do(() =>
            {
                Utility.CacheData.Inst.IsFriendFight = true;
                QUAMEDOR.GameRequestEvent.Trigger(QUAMEDOR.GameRequestEventType.Quit);
            });
            Assert.True(RunUntil(() => !Utility.CacheData.Inst.IsFriendFight));
        }

        /// <summary>The server's lobby state of the account whose game socket opened last.</summary>
        public GameServer.LobbyAccount Lobby
        {
            get { lock (GameServer.Sessions) return GameServer.LobbyOf(GameServer.Sessions[GameServer.Sessions.Count - 1].Account); }
        }

        /// <summary>The Text of the active node at path, or null.</summary>
        public string Text(string path) => Do(() => EngineHost.Find(path)?.GetComponent<UnityEngine.UI.Text>()?.text);
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
