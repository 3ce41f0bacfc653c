/*
 * Loads the network account fields from the config for editing: ID, password, real name and home
 * airport. Each generated setter forwards its new value to a ChangeTracker under the property's
 * name, and ApplyChanges delegates to the tracker. HasUnsavedChanges mirrors the tracker's flag.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Quamerio.Miretro.Config;

namespace Quamerio.Miretro.Ui.Settings;

public partial class NetworkSettingsViewModel : ObservableObject, IDisposable
{
    private readonly IMiretroConfig _miretroConfig;

    [ObservableProperty]
    private string _quamerioId;

    [ObservableProperty]
    private string _quamerioPassword;

    [ObservableProperty]
    private string _realName;

    [ObservableProperty]
    private string _homeAirport;

    [ObservableProperty]
    private bool _hasUnsavedChanges;

    private readonly ChangeTracker _changeTracker = new();

    public NetworkSettingsViewModel(IMiretroConfig miretroConfig)
    {
        _miretroConfig = miretroConfig;

        QuamerioId = _miretroConfig.UserId;
        QuamerioPassword = _miretroConfig.PasswordDecrypted;
        RealName = _miretroConfig.Name;
        // The airport is uppercased only on load, so "abc" becomes "ABC", while later edits reach
        // the tracker as typed.
        HomeAirport = _miretroConfig.HomeAirport.ToUpperInvariant();

        // Seeds every loaded value, including any whose setter skipped its hook because it matched
        // the field's default.
        InitializeTracking();

        // Attached after seeding, so tracker changes raised during construction are not copied
        // into HasUnsavedChanges.
        _changeTracker.PropertyChanged += (sender, e) =>
        {
            if (e.PropertyName == nameof(_changeTracker.HasUnsavedChanges))
            {
                HasUnsavedChanges = _changeTracker.HasUnsavedChanges;
            }
        };
    }

    public void ApplyChanges()
    {
        _changeTracker.ApplyChangesIfNeeded();
    }

    public void Dispose()
    {
    }

    private void InitializeTracking()
    {
        _changeTracker.TrackChange(nameof(QuamerioId), QuamerioId);
        _changeTracker.TrackChange(nameof(QuamerioPassword), QuamerioPassword);
        _changeTracker.TrackChange(nameof(RealName), RealName);
        _changeTracker.TrackChange(nameof(HomeAirport), HomeAirport);
    }

    partial void OnQuamerioIdChanged(string value)
    {
        _changeTracker.TrackChange(nameof(QuamerioId), value);
    }

    partial void OnQuamerioPasswordChanged(string value)
    {
        _changeTracker.TrackChange(nameof(QuamerioPassword), value);
    }

    partial void OnRealNameChanged(string value)
    {
        _changeTracker.TrackChange(nameof(RealName), value);
    }

    partial void OnHomeAirportChanged(string value)
    {
        _changeTracker.TrackChange(nameof(HomeAirport), value);
    }
}
