/*
 * Holds one shared toast notifier for the app, shown at the bottom-right of the primary screen, 10
 * pixels in from each edge.
 */
using NLog;
using System;
using System.Windows;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace BodyshopPartner.Utils
{
    public static class Notifications
    {
        /**
        * Configure the notification system for system-wide (across all monitors) notifications
        */
        public static Notifier notifier = new Notifier(cfg =>
        {
            cfg.PositionProvider = new PrimaryScreenPositionProvider(
                corner: ToastNotifications.Position.Corner.BottomRight,
                offsetX: 10,
                offsetY: 10);

            // Each toast lasts 3 seconds, and at most 5 are on screen at a time.
            cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
                notificationLifetime: TimeSpan.FromSeconds(3),
                maximumNotificationCount: MaximumNotificationCount.FromCount(5));

            // This reads Application.Current, so the notifier needs a running WPF application.
            cfg.Dispatcher = Application.Current.Dispatcher;
        });
    }
}
