/*
 * Yields true when a value holds no usable Guid, so a binding can switch on whether an id has been
 * set.
 */
using System;
using System.Windows.Data;

namespace Mellera.OnlineBackup.UI.Converters
{
    public class EmptyGuidToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as-cast gives null for a null value and for any value that is not a Guid.
            // Together with Guid.Empty, all of these return true.
            Guid? guid = value as Guid?;

            if (guid == null || guid == Guid.Empty)
                return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
