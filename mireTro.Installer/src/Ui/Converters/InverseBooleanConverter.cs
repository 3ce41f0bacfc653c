/*
 * Flips a bool in both directions for Avalonia bindings. Any value that isn't a bool, including
 * null, yields AvaloniaProperty.UnsetValue rather than throwing.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;

namespace mireTro.Installer.Ui.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is bool b) return !b;
            return AvaloniaProperty.UnsetValue;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is bool b) return !b;
            return AvaloniaProperty.UnsetValue;
        }
    }
}
