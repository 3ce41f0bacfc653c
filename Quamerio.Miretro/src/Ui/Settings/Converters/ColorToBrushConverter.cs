/*
 * Converts a Color into an opaque solid brush and back again. The alpha channel is dropped, so the
 * brush is always fully opaque. Values of the wrong type convert to transparent in both
 * directions.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace Quamerio.Miretro.Ui.Settings.Converters;

public class ColorToBrushConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not Color color)
            return Brushes.Transparent;
        return new SolidColorBrush(Color.FromRgb(
            color.R,
            color.G,
            color.B),
            1);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is ISolidColorBrush brush ? brush.Color : Colors.Transparent;
    }
}
