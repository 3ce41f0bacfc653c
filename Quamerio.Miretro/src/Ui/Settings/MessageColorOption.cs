/*
 * Holds one editable message color for a role, keeping a hex string, a parsed Color and a preview
 * brush in step. Setting either ColorHex or Color updates the other. The inequality checks stop
 * the two change handlers from calling each other endlessly.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Config;

namespace Quamerio.Miretro.Ui.Settings;

public partial class MessageColorOption : ObservableObject
{
    [ObservableProperty]
    private string _colorHex;

    [ObservableProperty]
    private Color _color;

    [ObservableProperty]
    private SolidColorBrush _previewBrush;

    public MessageColorOption(MessageColorRole role, string colorHex)
    {
        Role = role;
        DisplayName = MessageColorDefaults.GetDisplayName(role);
        DefaultColorHex = MessageColorDefaults.GetDefault(role);
        // The fields are set directly, so the change handlers do not run during construction.
        _colorHex = MessageColorDefaults.NormalizeHex(colorHex, role);
        _color = Color.Parse(CurrentColorHex);
        _previewBrush = new SolidColorBrush(_color);
    }

    public MessageColorRole Role { get; }
    public string DisplayName { get; }
    public string DefaultColorHex { get; }
    public string CurrentColorHex => MessageColorDefaults.NormalizeHex(ColorHex, Role);

    [RelayCommand]
    public void ResetToDefault()
    {
        ColorHex = DefaultColorHex;
    }

    partial void OnColorHexChanged(string value)
    {
        var normalized = CurrentColorHex;
        if (Color != Color.Parse(normalized))
        {
            Color = Color.Parse(normalized);
        }

        OnPropertyChanged(nameof(CurrentColorHex));
    }

    partial void OnColorChanged(Color value)
    {
        PreviewBrush = new SolidColorBrush(Color.FromRgb(value.R, value.G, value.B));

        // Alpha is dropped: R 255, G 128, B 0 becomes "#FF8000". The preview brush is also built
        // from RGB alone.
        var hex = $"#{value.R:X2}{value.G:X2}{value.B:X2}";
        if (ColorHex != hex)
        {
            ColorHex = hex;
        }

        OnPropertyChanged(nameof(CurrentColorHex));
    }
}
