using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Brireria.UI.Common.Component.UIHelper;

namespace Brireria.UI.Common.ViewModel
{
    /// <summary>
    /// A borderless, see-through window that dims the main window it covers; its content sits on
    /// top of the dimmed area.
    /// </summary>
    public class MaskWindow : Window
    {
        public MaskWindow()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Background = new SolidColorBrush(Color.FromArgb(0x66, 0, 0, 0));
            Loaded += onLoaded;
        }

        /// <summary>
        /// Places the mask over the main window.
        /// </summary>
        protected virtual void onLoaded(object sender, RoutedEventArgs e)
        {
            WindowHelper.CoverMainWindow(this);
        }

        /// <summary>
        /// A click on the mask closes the window; shown modally, ShowDialog returns false.
        /// </summary>
        protected void Mask_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Setting the result closes a modal window; a window opened with Show throws here.
                DialogResult = false;
            }
            catch (InvalidOperationException)
            {
                Close();
            }
        }
    }
}
