/*
 * Defines an attached bool, FocusWhen, that moves keyboard focus to a control when the property
 * changes to true. The static constructor registers one class handler for every Control. A change
 * to false does nothing. Setting true again while it is already true raises no change, so a
 * control can only be refocused this way after the property is first reset to false.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;

namespace Quamerio.Miretro.Ui.Behaviors;

public static class FocusBehavior
{
    public static readonly AttachedProperty<bool> FocusWhenProperty =
        AvaloniaProperty.RegisterAttached<Control, bool>(
            "FocusWhen",
            typeof(FocusBehavior),
            false
        );

    public static bool GetFocusWhen(Control control) => control.GetValue(FocusWhenProperty);

    public static void SetFocusWhen(Control control, bool value) => control.SetValue(FocusWhenProperty, value);

    static FocusBehavior()
    {
        FocusWhenProperty.Changed.AddClassHandler<Control>(OnFocusWhenChanged);
    }

    private static void OnFocusWhenChanged(Control control, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.NewValue is true)
        {
            // Use dispatcher to ensure focus happens after UI updates
            Dispatcher.UIThread.Post(() => control.Focus());
        }
    }
}
