/*
 * Loads three settings from the config for editing: the automatic mode flag, the keep-visible flag
 * and the release channel. Each generated setter passes its new value to a ChangeTracker under the
 * property's name. InitializeTracking seeds the tracker with the loaded values, and ApplyChanges
 * delegates to it. HasUnsavedChanges copies the tracker's own flag whenever the tracker reports a
 * change to that property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Updates;

namespace Quamerio.Miretro.Ui.Settings
{
    public partial class MiscSettingsViewModel : ObservableObject, IDisposable
    {
        private readonly ChangeTracker _changeTracker;

        [ObservableProperty]
        private bool _automaticModeC;

        [ObservableProperty]
        private bool _keepVisible;

        [ObservableProperty]
        private UpdateChannel _releaseChannel;

        [ObservableProperty]
        private bool _hasUnsavedChanges;

        public MiscSettingsViewModel(IMiretroConfig config)
        {
            _changeTracker = new ChangeTracker();

            // Only these two channels are offered, in this order.
            AvailableChannels = [UpdateChannel.Stable, UpdateChannel.Beta];

            // Subscribed before the properties are assigned, so tracker changes caused by those
            // assignments already reach HasUnsavedChanges.
            _changeTracker.PropertyChanged += OnChangeTrackerPropertyChanged;

            AutomaticModeC = config.AutomaticModeC;
            KeepVisible = config.KeepVisible;
            ReleaseChannel = config.ReleaseChannel;

            // Needed because the toolkit setter skips its changed hook when the loaded value
            // equals the field's default, so the tracker would otherwise never see it.
            InitializeTracking();
        }

        public List<UpdateChannel> AvailableChannels { get; }

        public void ApplyChanges()
        {
            _changeTracker.ApplyChangesIfNeeded();
        }

        private void OnChangeTrackerPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // nameof yields just "HasUnsavedChanges", the name the tracker raises.
            if (e.PropertyName == nameof(_changeTracker.HasUnsavedChanges))
            {
                HasUnsavedChanges = _changeTracker.HasUnsavedChanges;
            }
        }

        public void Dispose()
        {
        }

        private void InitializeTracking()
        {
            _changeTracker.TrackChange(nameof(AutomaticModeC), AutomaticModeC);
            _changeTracker.TrackChange(nameof(KeepVisible), KeepVisible);
            _changeTracker.TrackChange(nameof(ReleaseChannel), ReleaseChannel);
        }

        partial void OnAutomaticModeCChanged(bool value)
        {
            _changeTracker.TrackChange(nameof(AutomaticModeC), value);
        }

        partial void OnKeepVisibleChanged(bool value)
        {
            _changeTracker.TrackChange(nameof(KeepVisible), value);
        }

        partial void OnReleaseChannelChanged(UpdateChannel value)
        {
            _changeTracker.TrackChange(nameof(ReleaseChannel), value);
        }
    }
}
