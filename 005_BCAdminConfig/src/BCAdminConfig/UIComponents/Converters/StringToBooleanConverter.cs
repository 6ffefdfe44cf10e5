/*
 * Converts a bound string to a boolean with BCUtils.ConvertStringToBoolean; ConvertBack returns
 * the value unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BCAdminConfig.UIComponents.Converters
{
    public class StringToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is cast directly to string, so a bound value of any other type throws
            // here.
            return BridgeChecker.BCUtils.ConvertStringToBoolean((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;

        }
    }


}
