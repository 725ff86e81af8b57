// Stand-in for the Firebase Unity SDK (Firebase, Firebase.Messaging):
// dependencies are available, topic subscriptions complete at once (and are logged) and no message arrives.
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
        public static LogLevel LogLevel { get; set; } = LogLevel.Info;

        /// <summary>
        /// Always reports Available without checking, whereas the SDK checks and may try to fix
        /// Google Play services on Android.
        /// </summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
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
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        public FirebaseNotification Notification { get; set; }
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

        /// <summary>
        /// Completes at once and only records the topic locally, whereas the SDK's task finishes
        /// after the messaging backend applies it.
        /// </summary>
        public static Task SubscribeAsync(string topic)
        {
            lock (Topics) Topics.Add(topic);
            Debug.Log("[FirebaseMessaging] subscribed " + topic);
            return Task.CompletedTask;
        }

        public static Task UnsubscribeAsync(string topic)
        {
            lock (Topics) Topics.Remove(topic);
            Debug.Log("[FirebaseMessaging] unsubscribed " + topic);
            return Task.CompletedTask;
        }
    }
}
