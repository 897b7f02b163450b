using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.Common.Component.Textboxs
{
    /// <summary>
    /// A password input (WPF's PasswordBox is sealed, so it is hosted). Password is a dependency
    /// property kept in step with the box both ways, so it can be bound; focus goes to the box (the
    /// host is no tab stop, so Shift+Tab leaves the box).
    /// </summary>
    public class PasswordImageBox : UserControl
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            nameof(Password), typeof(string), typeof(PasswordImageBox),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        private readonly PasswordBox _passwordBox = new PasswordBox();

        public PasswordImageBox()
        {
            Focusable = true;
            IsTabStop = false;
            Content = _passwordBox;
            _passwordBox.PasswordChanged += (_, _) =>
            {
                if (Password != _passwordBox.Password)
                {
                    Password = _passwordBox.Password;
                }
            };
        }

        public string Password
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = ((PasswordImageBox)d)._passwordBox;
            var value = e.NewValue as string ?? "";
            if (box.Password != value)
            {
                box.Password = value;
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
            {
                _passwordBox.Focus();
            }
        }
    }
}
