/*
 * Describes one font picker entry: a null FontFamily stands for the built-in default, and other
 * entries wrap a system font shown under its own name.
 */
using Avalonia.Media;

namespace Quamerio.Miretro.Ui.Settings;

public sealed class FontFamilyOption
{
    public FontFamily? FontFamily { get; init; }

    public bool IsSeparator { get; init; }

    public string DisplayName { get; init; } = string.Empty;

    public static FontFamilyOption CreateDefault()
    {
        return new FontFamilyOption
        {
            DisplayName = "Default (Roboto Mono)",
            FontFamily = null,
            IsSeparator = false
        };
    }

    /// <summary>
    /// The view model matches saved settings against this Name.
    /// </summary>
    public static FontFamilyOption Create(FontFamily font)
    {
        return new FontFamilyOption
        {
            DisplayName = font.Name,
            FontFamily = font,
            IsSeparator = false
        };
    }
}
