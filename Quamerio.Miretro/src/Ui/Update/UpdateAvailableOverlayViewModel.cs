/*
 * Runs an update-available overlay. ShowAsync fills the bound properties from the channel info,
 * makes the overlay visible and returns a task that the buttons' commands complete with the user's
 * choice. Update now completes the task but leaves the overlay shown, so the caller can call
 * StartDownloading and later HideOverlay. Remind-later and quit hide the overlay as they complete
 * the task.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Updates;

namespace Quamerio.Miretro.Ui.Update
{
    public partial class UpdateAvailableOverlayViewModel : ObservableObject
    {
        [ObservableProperty]
        private bool _isVisible;

        [ObservableProperty]
        private string _latestVersion = string.Empty;

        [ObservableProperty]
        private string _releaseNotes = string.Empty;

        [ObservableProperty]
        private bool _isMandatory;

        [ObservableProperty]
        private string _channelLabel = string.Empty;

        [ObservableProperty]
        private bool _hasReleaseNotes;

        [ObservableProperty]
        private bool _isDownloading;

        [ObservableProperty]
        private bool _pluginHotReloadAvailable;

        /// <summary>
        /// Pending result for the latest ShowAsync call. A new call replaces it, so the commands no
        /// longer complete an earlier caller's task.
        /// </summary>
        private TaskCompletionSource<UpdateDialogResult>? _tcs;

        public Task<UpdateDialogResult> ShowAsync(ChannelVersionInfo channelInfo, bool isMandatory, UpdateChannel channel, bool pluginHotReloadAvailable = false)
        {
            PluginHotReloadAvailable = pluginHotReloadAvailable;
            LatestVersion = channelInfo.Version;
            ReleaseNotes = channelInfo.ReleaseNotes;
            // Whitespace-only notes count as none, so "  " gives false.
            HasReleaseNotes = !string.IsNullOrWhiteSpace(channelInfo.ReleaseNotes);
            IsMandatory = isMandatory;
            ChannelLabel = channel == UpdateChannel.Beta ? "Beta" : "Stable";
            _tcs = new TaskCompletionSource<UpdateDialogResult>();
            IsVisible = true;
            return _tcs.Task;
        }

        public void StartDownloading()
        {
            IsDownloading = true;
        }

        public void HideOverlay()
        {
            IsDownloading = false;
            IsVisible = false;
        }

        private void Complete(UpdateDialogResult result)
        {
            IsVisible = false;
            // TrySetResult ignores a repeated click once the task is resolved. The null check
            // covers commands fired before any ShowAsync.
            _tcs?.TrySetResult(result);
        }

        [RelayCommand]
        private void UpdateNow() => _tcs?.TrySetResult(UpdateDialogResult.UpdateNow);

        [RelayCommand]
        private void RemindLater() => Complete(UpdateDialogResult.RemindLater);

        [RelayCommand]
        private void Quit() => Complete(UpdateDialogResult.Quit);
    }
}
