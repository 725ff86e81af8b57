// Stands in for the game server's accounts and logins: e-mail sign-up, verification, password reset and the
// device, CBT, Apple and Discord logins, kept in memory. A login reply carries a token; the game socket opens
// only for a token that a login issued (GET /ws?token=…).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    public const int ErrEmailTaken = 1001, ErrMissingField = 1002, ErrWrongCode = 1003, ErrNoAccount = 1004,
        ErrWrongPassword = 1005, ErrNotVerified = 1006, ErrUnknownToken = 1007;

    public class EmailAccount
    {
        public string Password, Code, ResetCode;
        public bool Verified;
    }

    /// <summary>The code the development build sends instead of the mailed one; null refuses it.</summary>
    public static string DevVerifyCode = "000000";
    public static readonly Dictionary<string, EmailAccount> EmailAccounts = new Dictionary<string, EmailAccount>(StringComparer.OrdinalIgnoreCase);
    /// <summary>Login token → account.</summary>
    public static readonly Dictionary<string, string> LoginTokens = new Dictionary<string, string>();
    public static readonly List<JObject> Logs = new List<JObject>();
    static readonly Dictionary<string, string> appleTokens = new Dictionary<string, string>();
    static readonly HashSet<string> discordStates = new HashSet<string>();
    static readonly object loginLock = new object();
    static readonly Random random = new Random();

    static void RegisterLogin()
    {
        Login("/api/email/create", r => EmailCreate((string)r["EmailAccount"], (string)r["Password"]));
        Login("/api/email/verify", r => EmailVerify((string)r["EmailAccount"], (string)r["VerifyCode"]));
        Login("/api/login/email", r => EmailLogin((string)r["EmailAccount"], (string)r["Password"]));
        Login("/api/email/forgot", r => Forgot((string)r["EmailAccount"]));
        Login("/api/email/forgot/verify", r => ForgotVerify((string)r["EmailAccount"], (string)r["VerifyCode"], (string)r["Password"]));
        Login("/api/login/device", r => Issue("guest-", (string)r["DeviceID"]));
        Login("/api/login/cbt", r => Issue("cbt-", (string)r["Account"]));
        Login("/api/login/apple", r => appleTokens.TryGetValue((string)r["IdentityToken"] ?? "", out var user) ? Issue("apple-", user) : Code(ErrUnknownToken));
        Login("/api/login/discord/state", r => DiscordState());
        Login("/api/login/discord", r => discordStates.Remove((string)r["State"] ?? "") ? Issue("discord-", (string)r["Code"]) : Code(ErrUnknownToken));
        Login("/api/log", r => Log(r));
    }

    static void Login(string url, Func<JObject, JObject> reply)
    {
        Posts[url] = r => { lock (loginLock) return reply(r); };
    }

    static JObject Code(int e) => new JObject { ["e"] = e, ["ErrString"] = e == 0 ? "" : "error " + e };

    static string NewCode() => random.Next(0, 1000000).ToString("D6");

    static bool Empty(params string[] values) => Array.Exists(values, string.IsNullOrWhiteSpace);

    static JObject EmailCreate(string email, string password)
    {
        if (Empty(email, password)) return Code(ErrMissingField);
        if (EmailAccounts.ContainsKey(email)) return Code(ErrEmailTaken);
        EmailAccounts[email] = new EmailAccount { Password = password, Code = NewCode() };
        return Code(0);
    }

    static bool CodeMatches(string code, string issued) => !string.IsNullOrEmpty(code) && (code == issued || code == DevVerifyCode);

    static JObject EmailVerify(string email, string code)
    {
        if (email == null || !EmailAccounts.TryGetValue(email, out var account)) return Code(ErrNoAccount);
        if (!CodeMatches(code, account.Code)) return Code(ErrWrongCode);
        account.Verified = true;
        return Code(0);
    }

    static JObject EmailLogin(string email, string password)
    {
        if (email == null || !EmailAccounts.TryGetValue(email, out var account)) return Code(ErrNoAccount);
        if (account.Password != password) return Code(ErrWrongPassword);
        if (!account.Verified) return Code(ErrNotVerified);
        return Issue("", email);
    }

    static JObject Forgot(string email)
    {
        if (email == null || !EmailAccounts.TryGetValue(email, out var account)) return Code(ErrNoAccount);
        account.ResetCode = NewCode();
        return Code(0);
    }

    static JObject ForgotVerify(string email, string code, string password)
    {
        if (email == null || !EmailAccounts.TryGetValue(email, out var account)) return Code(ErrNoAccount);
        if (account.ResetCode == null || !CodeMatches(code, account.ResetCode)) return Code(ErrWrongCode);
        if (Empty(password)) return Code(ErrMissingField);
        account.Password = password;
        account.ResetCode = null;
        return Code(0);
    }

    /// <summary>A login reply: the account and a new token for the game socket.</summary>
    static JObject Issue(string prefix, string id)
    {
        if (Empty(id)) return Code(ErrMissingField);
        var token = Guid.NewGuid().ToString("N");
        LoginTokens[token] = prefix + id;
        var reply = Code(0);
        reply["Account"] = prefix + id;
        reply["Token"] = token;
        return reply;
    }

    static JObject DiscordState()
    {
        var state = Guid.NewGuid().ToString("N");
        discordStates.Add(state);
        var reply = Code(0);
        reply["State"] = state;
        return reply;
    }

    static JObject Log(JObject request)
    {
        if (!LoginTokens.ContainsValue((string)request["Account"] ?? "")) return Code(ErrNoAccount);
        Logs.Add(request);
        return Code(0);
    }

    /// <summary>An identity token as Sign in with Apple would hand to the game (tests and scripts ask for one).</summary>
    public static string IssueAppleToken(string user)
    {
        lock (loginLock)
        {
            var token = Guid.NewGuid().ToString("N");
            appleTokens[token] = user;
            return token;
        }
    }

    /// <summary>The account that a socket's token logged in, or null.</summary>
    static string SocketAccount(string token)
    {
        lock (loginLock) return token != null && LoginTokens.TryGetValue(token, out var account) ? account : null;
    }
}
