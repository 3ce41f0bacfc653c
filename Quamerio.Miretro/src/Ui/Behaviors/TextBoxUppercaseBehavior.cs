/*
 * Uppercases typed text by rewriting each TextInput event in the tunnel phase, before the TextBox
 * inserts it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Xaml.Interactivity;
using System;

namespace Quamerio.Miretro.Ui.Behaviors
{
    public class TextBoxUppercaseBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            // The handler is added only when IsEnabled is true at attach time, and it is removed
            // under the same check at detach.
            if (IsEnabled)
            {
                AssociatedObject?.AddHandler(InputElement.TextInputEvent, TextInputHandler, RoutingStrategies.Tunnel);
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (IsEnabled)
            {
                AssociatedObject?.RemoveHandler(InputElement.TextInputEvent, TextInputHandler);
            }
        }

        private static void TextInputHandler(object? sender, TextInputEventArgs e)
        {
            // ToUpperInvariant gives the same result in every culture, and null text stays null.
            e.Text = e.Text?.ToUpperInvariant();
        }
    }
}
