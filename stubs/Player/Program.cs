// Stands in for the host's part of the Unity player: starts the game server stand-in, boots the engine
// stand-in with the game assembly, runs the player loop at 60 frames a second and reads console commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

public static class PlayerMain
{
    const float Step = 1f / 60f;
    static readonly Stopwatch Clock = Stopwatch.StartNew();
    static double nextFrame;
    static Assembly game;

    public static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        // --screen WxH: the device's screen size (1080x1920 unless given), set before the game starts
        int at = Array.IndexOf(args, "--screen");
        if (at >= 0)
        {
            var size = args[at + 1].Split('x');
            Screen.SetResolution(int.Parse(size[0]), int.Parse(size[1]), true);
            args = args.Where((_, i) => i != at && i != at + 1).ToArray();
        }
        GameServer.Start(GameServer.EnvironmentPort());
        game = Assembly.Load("Program");
        EngineHost.Boot(game);

        // Lines are read on their own thread so the loop keeps running while the console waits.
        var lines = new BlockingCollection<string>();
        var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        new Thread(() =>
        {
            string line;
            while ((line = input.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        nextFrame = Clock.Elapsed.TotalSeconds;
        while (true)
        {
            Frame();
            if (lines.IsCompleted) break;
            if (!lines.TryTake(out var line)) continue;
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try
            {
                if (!Run(line)) break;
            }
            catch (Exception e)
            {
                var error = e is TargetInvocationException t ? t.InnerException : e;
                Console.WriteLine("error: " + (error is ArgumentException ? error.Message : error.ToString()));
            }
        }
        GameServer.Stop();
        Console.Out.Flush();
        System.Environment.Exit(0);
        return 0;
    }

    /// <summary>One frame of the loop, then sleep the rest of it (real time).</summary>
    static void Frame()
    {
        EngineHost.Tick(Step);
        nextFrame += Step;
        var now = Clock.Elapsed.TotalSeconds;
        if (nextFrame > now) Thread.Sleep(TimeSpan.FromSeconds(nextFrame - now));
        else if (now - nextFrame > 0.25) nextFrame = now;
    }

    /// <summary>Runs one command; false on quit.</summary>
    static bool Run(string line)
    {
        var sp = line.IndexOf(' ');
        var cmd = sp < 0 ? line : line.Substring(0, sp);
        var rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
        switch (cmd)
        {
            case "wait":
                var frames = (int)Math.Round(double.Parse(rest, CultureInfo.InvariantCulture) * 60);
                for (int i = 0; i < frames; i++) Frame();
                return true;
            case "send":
                Send(Tokens(rest));
                return true;
            case "tap":
                if (!EngineHost.Tap(rest)) Console.WriteLine("not found: " + rest);
                return true;
            case "type":
                var at = rest.IndexOf(' ');
                var path = at < 0 ? rest : rest.Substring(0, at);
                if (!EngineHost.Type(path, at < 0 ? "" : rest.Substring(at + 1))) Console.WriteLine("not found: " + path);
                return true;
            case "screen":
                Console.WriteLine(EngineHost.Screen(rest.Length == 0 ? null : rest));
                return true;
            case "quit":
                return false;
            default:
                Console.WriteLine("unknown command: " + cmd);
                return true;
        }
    }

    /// <summary>send EVENT TYPE [ARG…]: calls the static Trigger of the event struct named EVENT.</summary>
    static void Send(List<string> words)
    {
        if (words.Count == 0) throw new ArgumentException("send EVENT TYPE [ARG…]");
        var args = words.Skip(1).ToList();
        var triggers = game.GetTypes()
            .Where(t => t.IsValueType && t.Name == words[0])
            .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == "Trigger"))
            .ToList();
        if (triggers.Count == 0) throw new ArgumentException("no event " + words[0]);
        var trigger = triggers.FirstOrDefault(m => m.GetParameters().Length == args.Count)
            ?? triggers.Where(m => m.GetParameters().Length >= args.Count && m.GetParameters().Count(p => !p.IsOptional) <= args.Count)
                .OrderBy(m => m.GetParameters().Length).FirstOrDefault()
            ?? throw new ArgumentException($"no {words[0]}.Trigger takes {args.Count} arguments");
        var ps = trigger.GetParameters();
        var values = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            values[i] = i < args.Count ? Convert(args[i], ps[i].ParameterType)
                : ps[i].HasDefaultValue ? ps[i].DefaultValue
                : ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
        }
        trigger.Invoke(null, values);
    }

    static object Convert(string word, Type type)
    {
        var t = Nullable.GetUnderlyingType(type) ?? type;
        if (word == "null" && (!type.IsValueType || t != type)) return null;
        if (t == typeof(string)) return word;
        if (t.IsEnum) return Enum.Parse(t, word, true);
        if (t == typeof(bool)) return bool.Parse(word);
        if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(word, t, CultureInfo.InvariantCulture);
        return JsonConvert.DeserializeObject(word, type);
    }

    /// <summary>Splits on spaces, keeping "quoted strings" and balanced {…}/[…] JSON as one word.</summary>
    static List<string> Tokens(string text)
    {
        var words = new List<string>();
        int i = 0;
        while (i < text.Length)
        {
            if (char.IsWhiteSpace(text[i])) { i++; continue; }
            var start = i;
            if (text[i] == '"')
            {
                var end = text.IndexOf('"', i + 1);
                if (end < 0) end = text.Length;
                words.Add(text.Substring(i + 1, end - i - 1));
                i = end + 1;
                continue;
            }
            int depth = 0;
            bool quoted = false;
            for (; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '"' && (i == 0 || text[i - 1] != '\\')) quoted = !quoted;
                else if (!quoted && (c == '{' || c == '[')) depth++;
                else if (!quoted && (c == '}' || c == ']')) depth--;
                else if (!quoted && depth <= 0 && char.IsWhiteSpace(c)) break;
            }
            words.Add(text.Substring(start, i - start));
        }
        return words;
    }
}
