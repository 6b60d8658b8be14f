/*
 * Turns a zero-based int index into a one-based row number for display, so index 0 shows as 1.
 * Other values pass through, and converting back leaves the source untouched.
 */
using System.Globalization;
using System.Windows.Data;

namespace Pn2MbConfigurator.Converters;

public sealed class RowIndexConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is int index)
            return index + 1;

        return value;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
