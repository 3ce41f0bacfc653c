/*
 * A text box that hands its text to SubmitCommand on Enter and walks a CommandLineViewModel's
 * history with the arrow keys. History works only while the DataContext is such a view model.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

namespace Quamerio.Miretro.Ui.Controls;

/// <summary>
/// A one-line text box: Enter runs SubmitCommand with the text and clears it; Up and Down walk
/// the history its DataContext (a CommandLineViewModel) keeps.
/// </summary>
public class CommandLineTextBox : TextBox
{
    public static readonly StyledProperty<ICommand?> SubmitCommandProperty =
        AvaloniaProperty.Register<CommandLineTextBox, ICommand?>(nameof(SubmitCommand));

    public ICommand? SubmitCommand
    {
        get => GetValue(SubmitCommandProperty);
        set => SetValue(SubmitCommandProperty, value);
    }

    /// <summary>
    /// Reuses the standard TextBox theme styles.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(TextBox);

    protected override void OnKeyDown(KeyEventArgs e)
    {
        var history = DataContext as CommandLineViewModel;
        switch (e.Key)
        {
            case Key.Enter:
                var text = Text ?? string.Empty;
                // Empty text, or a command that refuses it, leaves the box unchanged, but Enter is
                // still marked handled.
                if (text.Length > 0 && SubmitCommand?.CanExecute(text) == true)
                {
                    // Stored before the command runs, which resets the history position to just
                    // past the newest line.
                    history?.Add(text);
                    SubmitCommand.Execute(text);
                    Text = string.Empty;
                }
                e.Handled = true;
                return;
            // Without a history, the arrows fall through to the default behaviour.
            case Key.Up or Key.Down when history != null:
                var line = e.Key == Key.Up ? history.Previous() : history.Next();
                // Null at either end leaves the text as it is.
                if (line != null)
                {
                    Text = line;
                    CaretIndex = line.Length;
                }
                e.Handled = true;
                return;
        }

        base.OnKeyDown(e);
    }
}
