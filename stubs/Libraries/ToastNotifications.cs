// Stand-in for the ToastNotifications packages (.Core, .Position, .Lifetime, .Messages; WPF, not served here):
// each message is a small borderless window in a corner of the primary screen's work area.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications.Position
{
    public enum Corner
    {
        BottomRight
    }

    public class PrimaryScreenPositionProvider
    {
        /// <summary>
        /// The corner is not stored, so every toast is placed at the bottom right, unlike the
        /// library, which positions toasts by the given corner; BottomRight is the only corner this
        /// enum offers.
        /// </summary>
        public PrimaryScreenPositionProvider(Corner corner, double offsetX, double offsetY)
        {
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        public double OffsetX { get; }

        public double OffsetY { get; }
    }
}

namespace ToastNotifications.Lifetime
{
    public class MaximumNotificationCount
    {
        public int Count { get; private set; }

        public static MaximumNotificationCount FromCount(int count) => new MaximumNotificationCount { Count = count };
    }

    public class TimeAndCountBasedLifetimeSupervisor
    {
        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
            NotificationLifetime = notificationLifetime;
            MaximumCount = maximumNotificationCount.Count;
        }

        public TimeSpan NotificationLifetime { get; }

        public int MaximumCount { get; }
    }
}

namespace ToastNotifications.Core
{
    public class NotifierConfiguration
    {
        public PrimaryScreenPositionProvider PositionProvider { get; set; }

        public TimeAndCountBasedLifetimeSupervisor LifetimeSupervisor { get; set; }

        public Dispatcher Dispatcher { get; set; }
    }
}

namespace ToastNotifications
{
    public class Notifier
    {
        private readonly NotifierConfiguration configuration = new NotifierConfiguration();
        private readonly List<Window> open = new List<Window>();

        public Notifier(Action<NotifierConfiguration> configure)
        {
            configure(configuration);
        }

        public void Show(string text, Brush background)
        {
            configuration.Dispatcher.Invoke(() =>
            {
                if (open.Count >= configuration.LifetimeSupervisor.MaximumCount)
                {
                    open[0].Close();
                }

                var toast = new Window
                {
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    Topmost = true,
                    Width = 300,
                    SizeToContent = SizeToContent.Height,
                    Background = background,
                    Content = new TextBlock { Text = text, Foreground = Brushes.White, Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap }
                };
                toast.Closed += (s, e) => open.Remove(toast);
                open.Add(toast);
                toast.Show();

                var area = SystemParameters.WorkArea;
                var bottom = area.Bottom - configuration.PositionProvider.OffsetY;
                foreach (var window in open)
                {
                    window.Left = area.Right - configuration.PositionProvider.OffsetX - window.ActualWidth;
                    bottom -= window.ActualHeight;
                    window.Top = bottom;
                }

                var timer = new DispatcherTimer { Interval = configuration.LifetimeSupervisor.NotificationLifetime };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    toast.Close();
                };
                timer.Start();
            });
        }
    }
}

namespace ToastNotifications.Messages
{
    public static class NotifierExtensions
    {
        public static void ShowSuccess(this Notifier notifier, string message) => notifier.Show(message, Brushes.ForestGreen);

        public static void ShowError(this Notifier notifier, string message) => notifier.Show(message, Brushes.Firebrick);

        public static void ShowInformation(this Notifier notifier, string message) => notifier.Show(message, Brushes.SteelBlue);
    }
}
