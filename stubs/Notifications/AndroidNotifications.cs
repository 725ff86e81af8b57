// Stand-in for Unity Mobile Notifications (Unity.Notifications.Android): channels and sent notifications are kept
// in lists; nothing is shown and no notification is ever received.
using System;
using System.Collections.Generic;

namespace Unity.Notifications.Android
{
    public enum Importance { None = 0, Low = 2, Default = 3, High = 4 }

    public struct AndroidNotificationChannel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Importance Importance { get; set; }
    }

    public struct AndroidNotification
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime FireTime { get; set; }
    }

    public class AndroidNotificationIntentData
    {
        public AndroidNotificationIntentData(int id, string channelId, AndroidNotification notification)
        {
            Id = id;
            Channel = channelId;
            Notification = notification;
        }

        public int Id { get; }
        public string Channel { get; }
        public AndroidNotification Notification { get; }
    }

    public static class AndroidNotificationCenter
    {
        public delegate void NotificationReceivedCallback(AndroidNotificationIntentData data);

        static int lastId;

        /// <summary>已登記的頻道與已排程的通知。</summary>
        public static readonly List<AndroidNotificationChannel> Channels = new List<AndroidNotificationChannel>();
        public static readonly List<AndroidNotificationIntentData> Scheduled = new List<AndroidNotificationIntentData>();

        public static event NotificationReceivedCallback OnNotificationReceived;

        public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
        {
            Channels.RemoveAll(c => c.Id == channel.Id);
            Channels.Add(channel);
        }

        public static int SendNotification(AndroidNotification notification, string channelId)
            => SendNotificationWithExplicitID(notification, channelId, ++lastId);

        public static int SendNotificationWithExplicitID(AndroidNotification notification, string channelId, int id)
        {
            // Sending again with an id that is already scheduled replaces that entry, as the real
            // center replaces such a notification.
            Scheduled.RemoveAll(n => n.Id == id);
            Scheduled.Add(new AndroidNotificationIntentData(id, channelId, notification));
            return id;
        }
    }
}
