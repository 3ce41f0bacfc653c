/*
 * Runs an optional command when a MenuItem is clicked and then closes the Popup that hosts the
 * item, so a menu in a flyout dismisses itself after a choice. Click is subscribed on attach and
 * unsubscribed on detach. The command runs only when CanExecute returns true for the current
 * CommandParameter. The popup is closed either way.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactivity;
using System.Windows.Input;
using System.Linq;

namespace Quamerio.Miretro.Ui.Behaviors;

public class CloseFlyoutOnClickBehavior : Behavior<MenuItem>
{
    public static readonly StyledProperty<ICommand?> CommandProperty =
        AvaloniaProperty.Register<CloseFlyoutOnClickBehavior, ICommand?>(nameof(Command));

    public static readonly StyledProperty<object?> CommandParameterProperty =
        AvaloniaProperty.Register<CloseFlyoutOnClickBehavior, object?>(nameof(CommandParameter));

    /// <summary>
    /// Command has no CLR setter, so its value can only be assigned through CommandProperty.
    /// </summary>
    public ICommand? Command => GetValue(CommandProperty);
    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        if (AssociatedObject != null)
        {
            AssociatedObject.Click += OnClick;
        }
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        if (AssociatedObject != null)
        {
            AssociatedObject.Click -= OnClick;
        }
    }

    private void OnClick(object? sender, RoutedEventArgs e)
    {
        // The parameter is read once so that CanExecute and Execute receive the same value.
        object? parameter = CommandParameter;
        if (Command?.CanExecute(parameter) == true)
        {
            Command.Execute(parameter);
        }

        // Walk up popup root chain
        if (sender is MenuItem menuItem &&
            menuItem.GetVisualAncestors().OfType<PopupRoot>().FirstOrDefault() is var root &&
            root?.Parent is Popup popup)
        {
            // The nearest PopupRoot above the item is found, and its Parent is closed if it is a
            // Popup. An item outside any popup closes nothing.
            popup.Close();
        }
    }
}
