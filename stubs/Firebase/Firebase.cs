// Stand-in for the Firebase Unity SDK (Firebase, Firebase.Messaging, Firebase.Analytics, Firebase.Crashlytics):
// dependencies are available, topic subscriptions complete at once and no message arrives; analytics events and
// crash reports are kept in a list and logged.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available, UnavailableDisabled, UnavailableInvalid, UnavailableMissing, UnavailablePermission,
        UnavailableUpdaterequired, UnavailableUpdating, UnavailableOther
    }

    public enum LogLevel { Verbose, Debug, Info, Warning, Error, Assert }

    public sealed class FirebaseApp
    {
        static FirebaseApp defaultInstance;

        FirebaseApp(string name) { Name = name; }

        public string Name { get; }
        public static LogLevel LogLevel { get; set; } = LogLevel.Info;
        public static FirebaseApp DefaultInstance => defaultInstance ??= new FirebaseApp("__FIRAPP_DEFAULT");

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
        public static Task<DependencyStatus> CheckDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
        public static DependencyStatus CheckDependencies() => DependencyStatus.Available;
    }
}

namespace Firebase.Messaging
{
    public class FirebaseNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public class FirebaseMessage
    {
        public string MessageId { get; set; }
        public string From { get; set; }
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        public FirebaseNotification Notification { get; set; }
        public bool NotificationOpened { get; set; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
        public FirebaseMessage Message { get; }
    }

    public static class FirebaseMessaging
    {
        /// <summary>目前訂閱中的 topic。</summary>
        public static readonly HashSet<string> Topics = new HashSet<string>();

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public static bool TokenRegistrationOnInitEnabled { get; set; } = true;

        public static Task SubscribeAsync(string topic)
        {
            lock (Topics) Topics.Add(topic);
            return Task.CompletedTask;
        }

        public static Task UnsubscribeAsync(string topic)
        {
            lock (Topics) Topics.Remove(topic);
            return Task.CompletedTask;
        }

        public static Task<string> GetTokenAsync() => Task.FromResult("");
        public static Task DeleteTokenAsync() => Task.CompletedTask;
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string name, string value) { Name = name; Value = value; }
        public Parameter(string name, long value) { Name = name; Value = value; }
        public Parameter(string name, double value) { Name = name; Value = value; }

        public string Name { get; }
        public object Value { get; }
        public override string ToString() => Name + "=" + Value;
    }

    public static class FirebaseAnalytics
    {
        /// <summary>記下的事件（名稱與參數）。</summary>
        public static readonly List<string> Logged = new List<string>();

        public static void LogEvent(string name) => LogEvent(name, new Parameter[0]);
        public static void LogEvent(string name, string parameterName, string parameterValue) => LogEvent(name, new Parameter(parameterName, parameterValue));
        public static void LogEvent(string name, string parameterName, long parameterValue) => LogEvent(name, new Parameter(parameterName, parameterValue));
        public static void LogEvent(string name, string parameterName, int parameterValue) => LogEvent(name, new Parameter(parameterName, parameterValue));
        public static void LogEvent(string name, string parameterName, double parameterValue) => LogEvent(name, new Parameter(parameterName, parameterValue));

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            var line = name + (parameters.Length > 0 ? " " + string.Join(", ", (object[])parameters) : "");
            lock (Logged) Logged.Add(line);
            Debug.Log("[FirebaseAnalytics] " + line);
        }

        public static void SetUserId(string userId) => LogEvent("set_user_id", "id", userId ?? "");
        public static void SetUserProperty(string name, string property) => LogEvent("set_user_property", name, property ?? "");
        public static void SetAnalyticsCollectionEnabled(bool enabled) { }
    }
}

namespace Firebase.Crashlytics
{
    public static class Crashlytics
    {
        public static readonly List<string> Logged = new List<string>();

        public static bool IsCrashlyticsCollectionEnabled { get; set; } = true;
        public static bool ReportUncaughtExceptionsAsFatal { get; set; }

        static void Record(string line)
        {
            lock (Logged) Logged.Add(line);
            Debug.Log("[Crashlytics] " + line);
        }

        public static void Log(string message) => Record(message);
        public static void LogException(Exception exception) => Record(exception?.ToString());
        public static void SetUserId(string identifier) => Record("user " + identifier);
        public static void SetCustomKey(string key, string value) => Record(key + "=" + value);
    }
}
