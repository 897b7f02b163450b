/*
 * Shows transient messages one window at a time; each window is built in code, coloured by
 * ResultType and closed by a DispatcherTimer. _current tracks the box on screen so a new call can
 * close it, and each box's Closed handler clears that reference only if it still points at that
 * box. Calls from other threads are re-posted to the UI dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Brireria.UI.Common.Enum;

namespace Brireria.UI.Common.View
{
    /// <summary>
    /// A short message that appears over a window and closes itself after a few seconds. A new
    /// message replaces the one still showing.
    /// </summary>
    public class ResultBox
    {
        /// <summary>
        /// Lazy creates one instance on first use, and its default mode is thread-safe.
        /// </summary>
        private static readonly Lazy<ResultBox> _instance = new(() => new ResultBox());
        private Window? _current;

        private ResultBox()
        {
        }

        public static ResultBox Instance => _instance.Value;

        /// <summary>
        /// Shows the message for the given seconds, centred over owner (the main window if null).
        /// Any thread may call it; the box is shown on the UI thread.
        /// </summary>
        public void ShowResult(string message, ResultType type, int seconds = 2, Window? owner = null)
        {
            var dispatcher = Application.Current?.Dispatcher;
            // Without a running Application there is no dispatcher, so nothing is shown.
            if (dispatcher == null)
            {
                return;
            }

            if (!dispatcher.CheckAccess())
            {
                // Re-posted asynchronously, so the caller returns before the box appears.
                dispatcher.BeginInvoke(() => ShowResult(message, type, seconds, owner));
                return;
            }

            // Closing the old box runs its Closed handler, which stops its timer and clears
            // _current before the new box is stored.
            _current?.Close();
            owner ??= Application.Current!.MainWindow;
            var box = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                SizeToContent = SizeToContent.WidthAndHeight,
                Content = new Border
                {
                    Background = new SolidColorBrush(GetColor(type)),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(16, 8, 16, 8),
                    Child = new TextBlock { Text = message ?? "", Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, MaxWidth = 480 }
                }
            };
            // Only a visible owner is used; otherwise the box centres on the screen.
            if (owner != null && owner.IsVisible)
            {
                box.Owner = owner;
                box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // Shown for at least one second: a value of 0 or less shows the box for 1 s.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Math.Max(1, seconds)) };
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                box.Close();
            };
            box.Closed += (_, _) =>
            {
                timer.Stop();
                // This check stops an older box that closes late from clearing a newer one.
                if (_current == box)
                {
                    _current = null;
                }
            };
            _current = box;
            box.Show();
            timer.Start();
        }

        /// <summary>
        /// Any ResultType not named here falls through to the last colour.
        /// </summary>
        private static Color GetColor(ResultType type) => type switch
        {
            ResultType.Success => Color.FromRgb(0x2E, 0x9E, 0x5B),
            ResultType.Info => Color.FromRgb(0x3A, 0x7B, 0xD5),
            ResultType.Warning => Color.FromRgb(0xE0, 0x8E, 0x1B),
            _ => Color.FromRgb(0xD6, 0x45, 0x45)
        };
    }
}
