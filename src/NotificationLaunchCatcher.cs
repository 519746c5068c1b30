/*
 * Stores local notifications that arrive while NotificationManager is not initialized in
 * NotificationManager.notificationAtLaunch for later handling. Each later one overwrites the last,
 * so only the latest is kept. Once NotificationManager is initialized, both handlers do nothing.
 */
using UnityEngine;
using VoxelBusters.NativePlugins;

//this object should be early in the array before all the managers
public class NotificationLaunchCatcher : MonoBehaviour
{
    private void OnEnable()
    {
        // Paired with removal in OnDisable, so a disabled catcher stops recording.
        NotificationService.DidLaunchWithLocalNotificationEvent += DidLaunchWithLocalNotificationEvent;
        NotificationService.DidReceiveLocalNotificationEvent += DidReceiveLocalNotificationEvent;
    }

    private void OnDisable()
    {
        NotificationService.DidLaunchWithLocalNotificationEvent -= DidLaunchWithLocalNotificationEvent;
        NotificationService.DidReceiveLocalNotificationEvent -= DidReceiveLocalNotificationEvent;
    }
    
    protected void DidLaunchWithLocalNotificationEvent(CrossPlatformNotification notification)
    {
        if (!NotificationManager.initialized)
        {
            NotificationManager.notificationAtLaunch = notification;
        }
    }

    protected void DidReceiveLocalNotificationEvent(CrossPlatformNotification notification)
    {
        if (!NotificationManager.initialized)
        {
            NotificationManager.notificationAtLaunch = notification;
        }
    }
}
