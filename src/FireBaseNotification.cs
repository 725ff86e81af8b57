/*
 * Connects a Unity component to Firebase Cloud Messaging and to Android local notifications. On
 * Start it attaches token and message handlers to the static FirebaseMessaging events, then
 * subscribes to or unsubscribes from one topic based on the saved Notification setting, and
 * OnDestroy detaches the same two handlers. OnRegisterNotification creates an Android channel
 * keyed by channelId, and OnSendMobileNotification posts to that channel, so the channel must be
 * registered first.
 */
using Firebase.Messaging;
using UnityEngine;
using Unity.Notifications.Android;

public class FireBaseNotification : MonoBehaviour
{
    /// <summary>
    /// Shared id between the channel created in OnRegisterNotification and every notification sent
    /// in OnSendMobileNotification; the two must match.
    /// </summary>
    private string channelId = "QUAMEDOR";
    private const string TOPIC_FUSION_PRIX = "/topics/FusionPrix";

    private void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        FirebaseMessaging.TokenReceived += TokenReceived;
        FirebaseMessaging.MessageReceived += MessageReceived;
        subscribe();
    }

    private void subscribe()
    {
        var setting = Utility.Singleton.Singleton<Utility.LocalConfig>.Inst.GetData();
        // A missing config (null) counts as opted in, so the topic is subscribed until the saved
        // Notification flag turns it off.
        ApplySubscription(setting == null || setting.Notification);
    }

    /// <summary>
    /// Static so settings code can toggle the topic without an instance; the returned task is not
    /// awaited, so this returns before the subscription change completes.
    /// </summary>
    public static void ApplySubscription(bool isOn)
    {
        if (isOn)
            FirebaseMessaging.SubscribeAsync(TOPIC_FUSION_PRIX);
        else
            FirebaseMessaging.UnsubscribeAsync(TOPIC_FUSION_PRIX);
    }

    void OnDestroy()
    {
        FirebaseMessaging.TokenReceived -= TokenReceived;
        FirebaseMessaging.MessageReceived -= MessageReceived;
    }
    private void TokenReceived(object sender, TokenReceivedEventArgs e) 
    {
        Debug.LogError("TokenReceived" + e.Token);
    }

    private void MessageReceived(object sender, MessageReceivedEventArgs e)
    {
        Debug.LogError("MessageReceived");
    }

    public void OnReceiveNotification()
    {
        // Each call attaches another anonymous handler that logs the id, title, body and channel
        // of a received notification.
        AndroidNotificationCenter.OnNotificationReceived += (AndroidNotificationIntentData data) =>
        {
            Debug.Log("Notification received : " + data.Id.ToString()
            + "\n"
            + "\n Notification received: "
             + "\n .Title: " + data.Notification.Title
             + "\n .Body: " + data.Notification.Text
             + "\n .Channel: " + data.Channel);
        };
    }

    public void OnRegisterNotification()
    {

        var channel = new AndroidNotificationChannel()
        {
            Id = channelId,
            Name = "Default Channel",
            Importance = Importance.Default,
            Description = "Generic notifications",
        };
        AndroidNotificationCenter.RegisterNotificationChannel(channel);
    }

    public void OnSendMobileNotification(string title, string text)
    {
        var notification = new AndroidNotification();
        notification.Title = title;
        notification.Text = text;
        notification.FireTime = System.DateTime.Now.AddSeconds(3);
        // OnRegisterNotification must have registered the channelId channel. The
        // notification fires 3 seconds after local now.
        AndroidNotificationCenter.SendNotification(notification, channelId);

    }

    public void NotificationReceivedCallback(AndroidNotificationIntentData data)
    {

    }

    public void IosNotificationReceiced()
    {

    }

}
