/*
 * Maps a radio status to the status indicator's background for Avalonia bindings. Active gets a
 * fixed brush parsed from a hex colour, and any other status or a non-status value yields null.
 * ConvertBack is one-way only and throws.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using System.Globalization;

namespace Quamerio.Miretro.Ui.RadioPanel.Converters;

/// <summary>
/// Converts RadioStatus to a background color for the status indicator.
/// </summary>
public class RadioStatusToBackgroundConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is RadioStatus status)
        {
            return status switch
            {
                RadioStatus.Active => SolidColorBrush.Parse("#27ae60"),
                _ => null
            };
        }

        return null;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
