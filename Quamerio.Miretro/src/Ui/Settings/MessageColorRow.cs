/*
 * Pairs a left color option with an optional right one for a two-column row. Each option's Color
 * changes are re-raised as this row's notifications, so bindings through Left or the
 * Right-prefixed properties refresh.
 */
using System.ComponentModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Quamerio.Miretro.Ui.Settings;

public class MessageColorRow : ObservableObject
{
    public MessageColorRow(MessageColorOption left, MessageColorOption? right)
    {
        Left = left;
        Right = right;
        Left.PropertyChanged += OnLeftPropertyChanged;

        if (Right != null)
        {
            Right.PropertyChanged += OnRightPropertyChanged;
        }
    }

    public MessageColorOption Left { get; }
    public MessageColorOption? Right { get; }

    public bool HasRight => Right != null;

    public string RightDisplayName => Right?.DisplayName ?? "";

    /// <summary>
    /// With no right option, the getter returns Transparent and the setter does nothing.
    /// </summary>
    public Color RightColor
    {
        get => Right?.Color ?? Colors.Transparent;
        set
        {
            if (Right != null)
            {
                Right.Color = value;
            }
        }
    }

    /// <summary>
    /// Raising Left makes bindings on Left's sub-properties read them again.
    /// </summary>
    private void OnLeftPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MessageColorOption.Color))
        {
            OnPropertyChanged(nameof(Left));
        }
    }

    private void OnRightPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MessageColorOption.Color))
        {
            OnPropertyChanged(nameof(RightColor));
            OnPropertyChanged("RightPreviewBrush");
        }
    }
}
