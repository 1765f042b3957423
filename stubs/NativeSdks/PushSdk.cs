// Stand-in for the push SDK's Java activity (…umengActivity): a push service is not rebuilt. It keeps the device's
// registration id, alias and tags, records the notifications asked for, and answers getTags and addAlias through
// UnitySendMessage to the receiver that init names.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Android;

namespace NativeSdks
{
    [JavaClass]
    public class umengActivity
    {
        /// <summary>Stand-in only: the notifications asked for, each as its arguments.</summary>
        public static readonly List<object[]> Notifications = new List<object[]>();

        private static readonly List<string> tags = new List<string>();
        private static string receiver;
        private static string registrationId;

        public static void init(string receiverName)
        {
            receiver = receiverName;
            registrationId = System.Guid.NewGuid().ToString("N");
            tags.Clear();
            Notifications.Clear();
        }

        public static string getRegistrationId()
        {
            return registrationId;
        }

        public static void addAlias(object alias, object aliasType)
        {
            UnityPlayer.UnitySendMessage(receiver, "OnAddAlias", aliasType + ":" + alias);
        }

        public static void addTags(object tag)
        {
            if (!tags.Contains(tag.ToString()))
            {
                tags.Add(tag.ToString());
            }
        }

        public static void deleteTags(object tag)
        {
            tags.Remove(tag.ToString());
        }

        public static void getTags()
        {
            UnityPlayer.UnitySendMessage(receiver, "OnGetTags", string.Join(",", tags));
        }

        public static void notificationUnicast(params object[] args)
        {
            Notifications.Add(args);
        }

        public static void notificationCustomizedcast(params object[] args)
        {
            Notifications.Add(args);
        }

        public static void sendNotification(params object[] args)
        {
            Notifications.Add(args);
        }
    }
}
