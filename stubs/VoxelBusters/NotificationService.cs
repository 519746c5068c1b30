// Stand-in for VoxelBusters Native Plugins notifications: scheduled local notifications are kept in a list (and logged); DeliverFirst() hands the one that fires first to the game as a tap would.
using System;
using System.Collections;
using System.Collections.Generic;

namespace VoxelBusters.NativePlugins
{
	[Flags]
	public enum NotificationType
	{
		None = 0,
		Badge = 1,
		Sound = 2,
		Alert = 4,
	}

	public enum eNotificationRepeatInterval
	{
		NONE,
		MINUTE,
		HOUR,
		DAY,
		WEEK,
		MONTH,
		YEAR,
	}

	public class CrossPlatformNotification
	{
		public class AndroidSpecificProperties
		{
			public string ContentTitle;
			public string TickerText;
			public string LargeIcon;
			public int BadgeCount;
		}

		public string AlertBody;
		public DateTime FireDate;
		public eNotificationRepeatInterval RepeatInterval;
		public IDictionary UserInfo;
		public string SoundName;
		public AndroidSpecificProperties AndroidProperties;
	}

	public class NotificationService
	{
		public delegate void ReceivedNotificationResponse(CrossPlatformNotification notification);

		public static event ReceivedNotificationResponse DidLaunchWithLocalNotificationEvent;
		public static event ReceivedNotificationResponse DidReceiveLocalNotificationEvent;

		// Scheduled and not yet delivered or cancelled, in the order they were scheduled.
		public static readonly List<CrossPlatformNotification> scheduled = new List<CrossPlatformNotification>();

		private static readonly Dictionary<CrossPlatformNotification, string> ids = new Dictionary<CrossPlatformNotification, string>();
		private static int lastID;

		public NotificationType registeredTypes { get; private set; }

		public void RegisterNotificationTypes(NotificationType notificationTypes)
		{
			registeredTypes = notificationTypes;
		}

		public string ScheduleLocalNotification(CrossPlatformNotification notification)
		{
			string id = (++lastID).ToString();
			scheduled.Add(notification);
			UnityEngine.Debug.Log("Notification scheduled for " + notification.FireDate.ToString("s") + ": " + (notification.AndroidProperties != null ? notification.AndroidProperties.ContentTitle : "") + " - " + notification.AlertBody);
			ids[notification] = id;
			return id;
		}

		public void CancelAllLocalNotification()
		{
			scheduled.Clear();
		}

		// Removes the scheduled notification that fires first and raises the launch event (app started
		// by the tap) or the receive event (app running); false when nothing is scheduled.
		public static bool DeliverFirst(bool atLaunch = false)
		{
			if (scheduled.Count == 0)
				return false;
			CrossPlatformNotification notification = scheduled[0];
			foreach (CrossPlatformNotification n in scheduled)
				if (n.FireDate < notification.FireDate)
					notification = n;
			scheduled.Remove(notification);
			ReceivedNotificationResponse handler = atLaunch ? DidLaunchWithLocalNotificationEvent : DidReceiveLocalNotificationEvent;
			if (handler != null)
				handler(notification);
			return true;
		}
	}

	public class Utility
	{
		public int applicationIconBadgeNumber { get; private set; }

		public void SetApplicationIconBadgeNumber(int badgeNumber)
		{
			applicationIconBadgeNumber = badgeNumber;
		}
	}

	public static class NPBinding
	{
		public static readonly NotificationService NotificationService = new NotificationService();
		public static readonly Utility Utility = new Utility();
	}
}

// The game names this namespace in a using only.
namespace VoxelBusters.Utility
{
	internal static class NamespaceMarker
	{
	}
}
