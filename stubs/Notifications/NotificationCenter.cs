// Stand-in for the device's local notification service: it records what is scheduled (by id) and forgets
// what is cancelled; nothing is ever shown on a device.
using System;
using System.Collections.Generic;

namespace Notifications
{
    public class ScheduledNotification
    {
        public int Id;
        public string Title;
        public string Text;
        public DateTime FireTime;
    }

    public static class NotificationCenter
    {
        public static readonly Dictionary<int, ScheduledNotification> Scheduled = new Dictionary<int, ScheduledNotification>();

        public static void Schedule(int id, string title, string text, DateTime fireTime)
        {
            Scheduled[id] = new ScheduledNotification { Id = id, Title = title, Text = text, FireTime = fireTime };
        }

        public static void Cancel(int id)
        {
            Scheduled.Remove(id);
        }
    }
}
