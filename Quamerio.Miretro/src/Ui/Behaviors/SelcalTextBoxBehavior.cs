/*
 * Restricts a TextBox to SELCAL input in two layers. A tunnel-phase key filter rejects keys whose
 * character the SelcalCode rules disallow. A text-change handler uppercases, strips and reformats
 * whatever text still gets in, for example from pasting, and then puts the caret back in a
 * sensible place.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Xaml.Interactivity;
using System;
using System.Linq;
using Quamerio.Miretro.Networking;

namespace Quamerio.Miretro.Ui.Behaviors
{
    public partial class SelcalTextBoxBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged += OnTextChanged;
                // The tunnel route runs this handler before the TextBox's own key handling.
                AssociatedObject.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged -= OnTextChanged;
                AssociatedObject.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
            }
        }

        private static char? KeyToChar(Key key)
        {
            // Relies on the Key enum being contiguous within each range; for example, Key.C gives
            // 'A' + 2 = 'C'. Any other key, including punctuation, yields null.
            return key switch
            {
                >= Key.D0 and <= Key.D9 => (char)('0' + (key - Key.D0)),
                >= Key.A and <= Key.Z => (char)('A' + (key - Key.A)),
                >= Key.NumPad0 and <= Key.NumPad9 => (char)('0' + (key - Key.NumPad0)),
                _ => null
            };
        }

        private void OnKeyDown(object? sender, KeyEventArgs e)
        {
            // Allow navigation & editing keys
            if (AssociatedObject == null)
            {
                return;
            }
            if (e.Key is Key.Back or Key.Delete or Key.Left or Key.Right or Key.Home or Key.End)
            {
                return;
            }

            // Block any key that does not map to an allowed SELCAL character
            var c = KeyToChar(e.Key);
            if (c.HasValue)
            {
                if (!SelcalCode.IsAllowedCharacter(c.Value))
                {
                    e.Handled = true;
                }
            }
            else
            {
                // Of the unmapped keys only Enter and Tab are allowed to pass through
                if (e.Key != Key.Enter && e.Key != Key.Tab)
                {
                    // Blocks unmapped keys such as Space or the Up and Down arrows.
                    e.Handled = true;
                }
            }
        }

        private void OnTextChanged(object? sender, TextChangedEventArgs? e)
        {
            if (AssociatedObject == null)
            {
                return;
            }
            string input = (AssociatedObject.Text?.ToUpper()) ?? string.Empty;

            // Keeps allowed characters and dashes, then hands the result to FormatSelcal.
            var formatted = FormatSelcal(new string(input.Where(c => SelcalCode.IsAllowedCharacter(c) || c == '-').ToArray()));

            // Setting Text raises TextChanged again; this comparison ends that cycle once the text
            // already matches its formatted form.
            if (AssociatedObject.Text != formatted)
            {
                var caret = AssociatedObject.CaretIndex;
                AssociatedObject.Text = formatted;
                // Adjust caret so that typing progresses naturally after auto-inserted dash
                if (caret == 3 && formatted.Length >= 3 && formatted[2] == '-')
                {
                    // If typing a third character turns "ABC" into "AB-C", the caret sits at 3,
                    // before the C; moving it to 4 puts it after the C.
                    AssociatedObject.CaretIndex = Math.Min(formatted.Length, caret + 1);
                }
                else
                {
                    // Clamped so the caret cannot pass the end when filtering has shortened the
                    // text.
                    AssociatedObject.CaretIndex = Math.Min(formatted.Length, caret);
                }
            }
        }
    }
}
