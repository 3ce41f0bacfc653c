using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Quamerio.Miretro.Shared.MessageBox;

/// <summary>
/// A message box drawn inside a window. ShowAsync makes it visible and completes with the button
/// the user picks; the box hides itself before the result is handed back.
/// </summary>
public partial class MessageBoxOverlayViewModel : ObservableObject, IDisposable
{
    private TaskCompletionSource<MessageBoxResult>? _tcs;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOkVisible), nameof(IsCancelVisible), nameof(IsYesNoVisible))]
    private MessageBoxButton _button = MessageBoxButton.Ok;

    [ObservableProperty]
    private bool _isVisible;

    [ObservableProperty]
    private string _title = "";

    [ObservableProperty]
    private string _message = "";

    public bool IsOkVisible => Button is MessageBoxButton.Ok or MessageBoxButton.OkCancel;
    public bool IsCancelVisible => Button == MessageBoxButton.OkCancel;
    public bool IsYesNoVisible => Button == MessageBoxButton.YesNo;

    /// <summary>
    /// A question still open when a new one is asked is answered with None.
    /// </summary>
    public Task<MessageBoxResult> ShowAsync(string? message, string title)
    {
        _tcs?.TrySetResult(MessageBoxResult.None);
        _tcs = new TaskCompletionSource<MessageBoxResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        Message = message ?? "";
        Title = title;
        IsVisible = true;
        return _tcs.Task;
    }

    [RelayCommand]
    private void Ok() => Complete(MessageBoxResult.Ok);

    [RelayCommand]
    private void Cancel() => Complete(MessageBoxResult.Cancel);

    [RelayCommand]
    private void Yes() => Complete(MessageBoxResult.Yes);

    [RelayCommand]
    private void No() => Complete(MessageBoxResult.No);

    internal void Complete(MessageBoxResult result)
    {
        IsVisible = false;
        var tcs = _tcs;
        _tcs = null;
        tcs?.TrySetResult(result);
    }

    public void Dispose() => Complete(MessageBoxResult.None);
}
