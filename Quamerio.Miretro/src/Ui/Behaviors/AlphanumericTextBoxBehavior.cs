/*
 * Rejects typed text in a TextBox that contains any character that is not a letter or digit, by
 * marking the text-input event handled in its tunnel phase. The handler is added on attach and
 * removed on detach, each only if the behavior is enabled at that moment.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Xaml.Interactivity;

namespace Quamerio.Miretro.Ui.Behaviors;

public class AlphanumericTextBoxBehavior : Behavior<TextBox>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        if (IsEnabled && AssociatedObject != null)
        {
            // Tunnel routing runs this handler before the TextBox's own handling of the event.
            AssociatedObject.AddHandler(InputElement.TextInputEvent, TextInputHandler, RoutingStrategies.Tunnel);
        }
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        if (IsEnabled && AssociatedObject != null)
        {
            AssociatedObject.RemoveHandler(InputElement.TextInputEvent, TextInputHandler);
        }
    }

    private static void TextInputHandler(object? sender, TextInputEventArgs e)
    {
        if (e.Text == null) return;
        
        var text = e.Text;
        for (int i = 0; i < text.Length; i++)
        {
            // One bad character drops the whole chunk: input "ab-" inserts nothing, not "ab".
            // char.IsLetterOrDigit also accepts non-ASCII letters and digits such as "é".
            if (!char.IsLetterOrDigit(text[i]))
            {
                e.Handled = true;
                return;
            }
        }
    }
}
