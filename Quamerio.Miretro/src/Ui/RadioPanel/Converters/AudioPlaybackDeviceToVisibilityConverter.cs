using System.Globalization;
using Avalonia.Data.Converters;

namespace Quamerio.Miretro.Ui.RadioPanel.Converters;

/// <summary>
/// Converts an <see cref="AudioPlaybackDevice"/> to a boolean visibility value.
/// Used to show the correct device icon.
/// </summary>
public class AudioPlaybackDeviceToVisibilityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Compares against the enum member name given as the converter parameter, e.g. "Headset".
        // A missing or non-string parameter returns false, so the icon is hidden.
        if (value is AudioPlaybackDevice device && parameter is string checkDevice)
        {
            return device.ToString() == checkDevice;
        }
        return false;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
