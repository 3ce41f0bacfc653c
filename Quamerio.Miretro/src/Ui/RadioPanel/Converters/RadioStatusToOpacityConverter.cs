/*
 * Maps a radio status to the status indicator's opacity. Idle and Active are fully opaque at 1.0,
 * while Off, any unlisted status and a non-status value all dim to 0.25. Binding back is
 * unsupported and throws.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace Quamerio.Miretro.Ui.RadioPanel.Converters;

/// <summary>
/// Converts RadioStatus to an opacity value for the status indicator.
/// </summary>
public class RadioStatusToOpacityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is RadioStatus status)
        {
            return status switch
            {
                RadioStatus.Off => 0.25,
                RadioStatus.Idle => 1.0,
                RadioStatus.Active => 1.0,
                _ => 0.25
            };
        }

        return 0.25;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
