using System;
using System.Globalization;
using System.Windows.Data;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.Schedule.Helper
{
    /// <summary>
    /// Shows the string resource a key names (a relation's CheckErrorTip holds a key); null stays null.
    /// </summary>
    public class ResourceKeyConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is string key && key.Length > 0 ? ResourceDictionaryManager.GetResource(key) : null;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
