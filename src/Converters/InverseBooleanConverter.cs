/*
 * Flips a bool in both directions so a binding can use the opposite of a flag. Values that are not
 * bool, including null, pass through unchanged.
 */
using System.Globalization;
using System.Windows.Data;

namespace Pn2MbConfigurator.Converters;

public sealed class InverseBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is bool boolean)
            return !boolean;

        return value;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is bool boolean)
            return !boolean;

        return value;
    }
}
