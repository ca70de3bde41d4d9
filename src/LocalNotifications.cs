using System;
using Notifications;

/// <summary>
/// Schedules and cancels the device's local notifications by id; scheduling an id again replaces it.
/// </summary>
public class LocalNotifications : Singleton<LocalNotifications>
{
    public static void ScheduleNotification(int id, string title, string text, int delaySeconds)
    {
        NotificationCenter.Schedule(id, title, text, DateTime.Now.AddSeconds(delaySeconds));
    }

    public static void CancelScheduledNotification(int id)
    {
        NotificationCenter.Cancel(id);
    }
}
