/*
 * Keeps an AvaloniaEdit TextEditor scrolled to its end by handling TextChanged and posting
 * ScrollToEnd to the UI dispatcher. Detaching unsubscribes before the base detach runs.
 */
using Avalonia.Threading;
using AvaloniaEdit;
using Avalonia.Xaml.Interactivity;
using System;

namespace Quamerio.Miretro.Ui.Behaviors;

public class AutoScrollToEndBehavior : Behavior<TextEditor>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        if (AssociatedObject != null)
        {
            AssociatedObject.TextChanged += OnTextChanged;
        }
    }

    protected override void OnDetaching()
    {
        if (AssociatedObject != null)
        {
            AssociatedObject.TextChanged -= OnTextChanged;
        }
        base.OnDetaching();
    }

    /// <summary>
    /// AssociatedObject is read when the posted action runs, not when it is queued, so the null
    /// check skips the scroll if it is null by then.
    /// </summary>
    private void OnTextChanged(object? sender, EventArgs e)
    {
        // Use dispatcher to ensure scroll happens after text is rendered
        Dispatcher.UIThread.Post(() => AssociatedObject?.ScrollToEnd());
    }
}
