using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZaldaRio
{
    public class NotificationContent
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// Shows a notice as a toast at the bottom right of the screen, which closes by itself.
    /// </summary>
    public class NotificationManager
    {
        public static NotificationManager GetInstance { get; } = new NotificationManager();

        private NotificationManager()
        {
        }

        public void Show(NotificationContent content, int timeOutSeconds)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var toast = new Window
                {
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    Topmost = true,
                    Width = 320,
                    SizeToContent = SizeToContent.Height,
                    Background = Brushes.WhiteSmoke,
                    Content = new TextBlock { Text = content.Message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(15) }
                };
                toast.Loaded += (sender, e) =>
                {
                    toast.Left = SystemParameters.WorkArea.Right - toast.ActualWidth - 10;
                    toast.Top = SystemParameters.WorkArea.Bottom - toast.ActualHeight - 10;
                };
                var closeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(timeOutSeconds) };
                closeTimer.Tick += (sender, e) =>
                {
                    closeTimer.Stop();
                    toast.Close();
                };
                toast.Show();
                closeTimer.Start();
            });
        }
    }
}
