/*
 * A ToggleButton whose content is a single Image, with the image's source swapped between two
 * image properties. UpdateImage picks the source from IsChecked and runs when either image
 * property changes and when the button is checked or unchecked, so the images and the state may be
 * set in any order.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace WPF.UI.Toolkit.Controls.Buttons
{
    /// <summary>
    /// A toggle button that shows UncheckedImage while off and CheckedImage while on.
    /// </summary>
    public class TwoImageToggleButton : ToggleButton
    {
        public static readonly DependencyProperty UncheckedImageProperty = DependencyProperty.Register(
            nameof(UncheckedImage), typeof(ImageSource), typeof(TwoImageToggleButton),
            new PropertyMetadata(null, (d, _) => ((TwoImageToggleButton)d).UpdateImage()));

        public static readonly DependencyProperty CheckedImageProperty = DependencyProperty.Register(
            nameof(CheckedImage), typeof(ImageSource), typeof(TwoImageToggleButton),
            new PropertyMetadata(null, (d, _) => ((TwoImageToggleButton)d).UpdateImage()));

        private readonly Image _image = new Image { Stretch = Stretch.Uniform };

        public TwoImageToggleButton()
        {
            // The button's content is this Image; replacing Content removes the image the button
            // switches.
            Content = _image;
        }

        public ImageSource? UncheckedImage
        {
            get => (ImageSource?)GetValue(UncheckedImageProperty);
            set => SetValue(UncheckedImageProperty, value);
        }

        public ImageSource? CheckedImage
        {
            get => (ImageSource?)GetValue(CheckedImageProperty);
            set => SetValue(CheckedImageProperty, value);
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            UpdateImage();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            UpdateImage();
        }

        private void UpdateImage()
        {
            // A null IsChecked counts as off and shows UncheckedImage.
            _image.Source = IsChecked == true ? CheckedImage : UncheckedImage;
        }
    }
}
