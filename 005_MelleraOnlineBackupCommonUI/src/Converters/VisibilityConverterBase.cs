using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Mellera.OnlineBackup.CommonUI.Converters
{
    /// <summary>
    /// Visible when the bound value is a T whose name (the enum member, or the class name of an
    /// object) is one of the comma-separated names of the converter parameter; Collapsed otherwise.
    /// </summary>
    public abstract class VisibilityConverterBase<T> : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is T && parameter != null)
            {
                string name = value is Enum ? value.ToString() : value.GetType().Name;
                if (Array.IndexOf(parameter.ToString().Split(','), name) >= 0)
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
