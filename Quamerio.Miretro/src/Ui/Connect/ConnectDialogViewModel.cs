/*
 * Backs the connect dialog. It holds the callsign, type code, SELCAL and observer-mode inputs,
 * fills a type-code suggestion list as the user types, and runs the Connect command. Connect
 * checks the simulator link, replay mode and callsign. It then asks through ConfirmConnectAsync
 * about missing audio devices, an unknown type code and a mismatch with the loaded aircraft,
 * hiding the dialog during each question. If every check passes, the inputs are saved as the
 * recent connection and the network manager connects. A replay-mode subscription, released in
 * Dispose, shows an error while the dialog is visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Networking.TypeCodes;
using Quamerio.Miretro.Networking.XplaneAdapter;

namespace Quamerio.Miretro.Ui.Connect;

public partial class ConnectDialogViewModel : ObservableViewModelBase, IDisposable
{
    private readonly IMiretroConfig _miretroConfig;
    private readonly INetworkManager _networkManager;
    private readonly IXplaneAdapter _xplaneAdapter;
    private readonly IDisposable _replayModeSubscription;

    [ObservableProperty]
    private ObservableCollection<TypeCodeItem> _typeCodes;

    [ObservableProperty]
    private string? _callsign;

    [ObservableProperty]
    private string? _callsignValidationError;

    [ObservableProperty]
    private string? _typeCode;

    [ObservableProperty]
    private string? _selCal;

    [ObservableProperty]
    private bool _observerMode;

    [ObservableProperty]
    private bool _isTypeCodePopupOpen;

    /// <summary>
    /// Set by SelectTypeCode so that writing a chosen suggestion into TypeCode does not rerun the
    /// filter and reopen the list.
    /// </summary>
    [ObservableProperty]
    private bool _isUpdatingTypeCode;

    [ObservableProperty]
    private bool _isVisible;

    [ObservableProperty]
    private string? _dialogError;

    [ObservableProperty]
    private ObservableCollection<TypeCodeItem> _filteredTypeCodes;

    /// <summary>
    /// Raised after each filter pass and whenever the popup closes, so the view can return focus to
    /// the type-code box.
    /// </summary>
    public event EventHandler? RequestFocusTextBox;

    /// <summary>
    /// Set by the view. It takes a message and a title and returns true to continue. While it is
    /// null, any Connect step that needs confirmation ends the connect without a message.
    /// </summary>
    public Func<string, string, Task<bool>>? ConfirmConnectAsync { get; set; }

    public ConnectDialogViewModel(
        ITypeCodesDatabase typeCodesDatabase,
        INetworkManager networkManager,
        IXplaneAdapter xplaneAdapter,
        IMiretroConfig miretroConfig)
    {
        _networkManager = networkManager;
        _xplaneAdapter = xplaneAdapter;
        _miretroConfig = miretroConfig;

        TypeCodes = new ObservableCollection<TypeCodeItem>(typeCodesDatabase.GetAll());
        FilteredTypeCodes = new ObservableCollection<TypeCodeItem>();

        Callsign = _miretroConfig.RecentConnection?.Callsign;
        // Assigning TypeCode runs the filter and can open the popup, which is why the popup is
        // forced closed right after.
        TypeCode = _miretroConfig.RecentConnection?.TypeCode;
        SelCal = _miretroConfig.RecentConnection?.SelCalCode;

        // Do not auto-open the popup when restoring a recent type code at startup
        IsTypeCodePopupOpen = false;

        // The error is set only when replay mode turns on while the dialog is shown. Turning
        // replay mode off leaves the error in place; it is cleared the next time the dialog
        // becomes visible.
        _replayModeSubscription = EventBus.Instance.Subscribe<ReplayModeEnabledChanged>(e =>
        {
            if (e.Enabled && IsVisible)
            {
                DialogError = "Cannot connect: Replay Mode is active in the simulator.";
            }
        });
    }
    partial void OnCallsignChanged(string? value)
    {
        // Any edit clears the last validation message until Connect validates again.
        CallsignValidationError = null;
    }

    partial void OnTypeCodeChanged(string? value)
    {
        if (!_isUpdatingTypeCode)
        {
            UpdateFilteredTypeCodes();
        }
    }

    /// <summary>
    /// However the popup closes, focus is requested back for the text box.
    /// </summary>
    partial void OnIsTypeCodePopupOpenChanged(bool value)
    {
        if (!value)
        {
            OnPopupClosed();
        }
    }

    partial void OnIsVisibleChanged(bool value)
    {
        if (value)
        {
            DialogError = null;
        }
    }

    public void Dispose()
    {
        _replayModeSubscription?.Dispose();
    }

    public void SelectTypeCode(string icao)
    {
        // The flag is reset in finally, so a throwing change handler cannot leave filtering
        // switched off.
        IsUpdatingTypeCode = true;
        try
        {
            TypeCode = icao;
            IsTypeCodePopupOpen = false;
        }
        finally
        {
            IsUpdatingTypeCode = false;
        }
    }

    private void UpdateFilteredTypeCodes()
    {
        if (IsUpdatingTypeCode) return;

        // An emptied box closes the popup and clears the suggestions.
        if (string.IsNullOrEmpty(TypeCode))
        {
            IsTypeCodePopupOpen = false;
            FilteredTypeCodes?.Clear();
            return;
        }

        if (TypeCodes != null)
        {
            // With input "bo", an entry matches if its type code, manufacturer or name contains
            // "bo", ignoring case. Entries whose type code matches come first, the rest after,
            // each group ordered by type code, and at most 15 are kept.
            var results = TypeCodes
                .Where(t => t.TypeCode.Contains(TypeCode, StringComparison.OrdinalIgnoreCase) ||
                           t.Manufacturer.Contains(TypeCode, StringComparison.OrdinalIgnoreCase) ||
                           t.Name.Contains(TypeCode, StringComparison.OrdinalIgnoreCase))
                .OrderBy(t => t.TypeCode.Contains(TypeCode, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ThenBy(t => t.TypeCode)
                .Take(15)
                .ToList();

            FilteredTypeCodes?.Clear();
            foreach (var result in results)
            {
                FilteredTypeCodes?.Add(result);
            }

            RequestFocusTextBox?.Invoke(this, EventArgs.Empty);

            // The popup opens only when there is at least one match, so input with no matches
            // closes it.
            IsTypeCodePopupOpen = results.Count > 0;
        }
    }

    private void OnPopupClosed()
    {
        RequestFocusTextBox?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private async Task Connect()
    {
        // These early returns set no message; only a failed callsign check shows an error.
        if (!_xplaneAdapter.IsXplaneConnected)
        {
            return;
        }

        if (_xplaneAdapter.ReplayModeEnabled)
        {
            return;
        }

        if (!ValidateCallsign())
        {
            return;
        }

        if (string.IsNullOrEmpty(TypeCode))
        {
            return;
        }

        // The three confirmations run in a fixed order: missing audio devices, unknown type code,
        // aircraft mismatch. A "no" to any of them ends the connect.
        string[] missingDevices = GetMissingAudioDevices();

        if (missingDevices.Length > 0)
        {
            if (ConfirmConnectAsync == null)
            {
                return;
            }

            // The dialog and popup are hidden while the question is shown and the dialog is shown
            // again afterwards, whatever the answer.
            IsVisible = false;
            IsTypeCodePopupOpen = false;

            bool confirmMissingDevices = await ConfirmConnectAsync(
                $"The following audio devices are not configured: {string.Join(", ", missingDevices)}. You may not be able to use voice until they are set in Settings. Do you want to continue connecting?",
                "AUDIO DEVICES NOT CONFIGURED");

            IsVisible = true;

            if (!confirmMissingDevices)
            {
                return;
            }
        }

        bool isValidTypecode = TypeCodes?.Any(t => t.TypeCode.Equals(TypeCode, StringComparison.OrdinalIgnoreCase)) ?? false;
        // The question is asked only when the list is non-empty, so an empty database skips the
        // known-code check.
        if (!isValidTypecode && TypeCodes?.Count > 0)
        {
            if (ConfirmConnectAsync == null)
            {
                return;
            }

            IsVisible = false;
            IsTypeCodePopupOpen = false;

            bool confirmTypeCode = await ConfirmConnectAsync(
                $"The type code you entered ({TypeCode}) is not a recognized ICAO aircraft type code. Are you sure you want to connect?",
                "INVALID TYPE CODE");

            IsVisible = true;

            if (!confirmTypeCode)
            {
                return;
            }
        }

        // Validate against the aircraft loaded in the simulator — not in observer mode
        string? aircraftCode = _xplaneAdapter.AircraftIcaoCode;
        // Skipped in observer mode or when the simulator reports no code. The comparison ignores
        // case, so "b738" matches "B738".
        if (!ObserverMode && !string.IsNullOrEmpty(aircraftCode) &&
            !string.Equals(aircraftCode, TypeCode, StringComparison.OrdinalIgnoreCase))
        {
            if (ConfirmConnectAsync == null)
            {
                return;
            }

            IsVisible = false;
            IsTypeCodePopupOpen = false;

            bool confirmMismatch = await ConfirmConnectAsync(
                $"The type code you entered ({TypeCode}) does not match the aircraft loaded in the simulator ({aircraftCode}). Are you sure you want to connect?",
                "TYPE CODE MISMATCH");

            IsVisible = true;

            if (!confirmMismatch)
            {
                return;
            }
        }

        string? callsign = Callsign?.Trim();
        // The saved SelCal turns null into an empty string, while the network call below is given
        // SelCal as it is.
        ConnectInfo connectInfo = new(callsign, TypeCode, SelCal ?? "", ObserverMode, false);

        // The inputs are saved before the connect call runs, so they persist whatever its outcome.
        _miretroConfig.RecentConnection = connectInfo;
        _miretroConfig.SaveConfig();

        IsVisible = false;

        // The trimmed callsign is sent, the same value that was validated.
        await _networkManager.Connect(callsign, TypeCode, SelCal, ObserverMode);
    }

    private bool ValidateCallsign()
    {
        // Input is trimmed first: " AB12 " becomes "AB12", which has 4 characters and passes.
        // Lengths from 2 to 12 are accepted. The pattern allows only A–Z and 0–9, so "ab12" is
        // rejected.
        string? callsign = Callsign?.Trim();

        if (string.IsNullOrEmpty(callsign))
        {
            CallsignValidationError = "Callsign is required.";
            return false;
        }

        if (callsign.Length < 2)
        {
            CallsignValidationError = "Callsign must be at least 2 characters.";
            return false;
        }

        if (callsign.Length > 12)
        {
            CallsignValidationError = "Callsign cannot exceed 12 characters.";
            return false;
        }

        if (!Regex.IsMatch(callsign, "^[A-Z0-9]+$"))
        {
            CallsignValidationError = "Callsign may contain only letters and numbers.";
            return false;
        }

        CallsignValidationError = null;
        return true;
    }

    /// <summary>
    /// Null, empty and whitespace-only device IDs all count as missing. Names are collected in a
    /// fixed order, for example "microphone, speaker" when only the headset is set.
    /// </summary>
    private string[] GetMissingAudioDevices()
    {
        var missingDevices = new List<string>();

        if (string.IsNullOrWhiteSpace(_miretroConfig.CaptureDeviceId))
            missingDevices.Add("microphone");

        if (string.IsNullOrWhiteSpace(_miretroConfig.HeadsetDeviceId))
            missingDevices.Add("headset");

        if (string.IsNullOrWhiteSpace(_miretroConfig.SpeakerDeviceId))
            missingDevices.Add("speaker");

        return missingDevices.ToArray();
    }

    [RelayCommand]
    private void CloseWindow()
    {
        // Only hides the dialog; the replay subscription stays active until Dispose.
        IsVisible = false;
    }
}
