/*
 * Edits font and message-color settings. Starting values are loaded from the config, and every
 * edit is passed to a ChangeTracker, whose unsaved-changes flag is mirrored into
 * HasUnsavedChanges. Fonts are chosen from a list that starts with the default entry. Sizes fall
 * back to fixed values. Twelve message color options are laid out as two-column rows. Dispose
 * detaches the handlers added to the options.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Config;

namespace Quamerio.Miretro.Ui.Settings;

public partial class FontsSettingsViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Keys are the property names for fonts and "MessageColors.&lt;Role&gt;" for colors. Fonts are
    /// tracked by name, so the default entry is tracked as null.
    /// </summary>
    private readonly ChangeTracker _changeTracker = new();
    private readonly IReadOnlyList<MessageColorOption> _messageColorOptionsLeftColumn;
    private readonly IReadOnlyList<MessageColorOption> _messageColorOptionsRightColumn;

    [ObservableProperty]
    private bool _hasUnsavedChanges;

    [ObservableProperty]
    private FontFamilyOption _messagesFontFamily;

    [ObservableProperty]
    private decimal _messagesFontSize;

    [ObservableProperty]
    private FontFamilyOption _controllerListFontFamily;

    [ObservableProperty]
    private decimal _controllerListFontSize;

    /// <summary>
    /// Built once per instance. Index 0 is always the default entry, and the constructor falls back
    /// to it.
    /// </summary>
    public IReadOnlyList<FontFamilyOption> AvailableFonts { get; } = BuildFontList();

    public FontsSettingsViewModel(IMiretroConfig config)
    {
        // Copies the tracker's flag into an observable property that views can bind to.
        _changeTracker.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ChangeTracker.HasUnsavedChanges))
            {
                HasUnsavedChanges = _changeTracker.HasUnsavedChanges;
            }
        };

        // An empty saved name, or one matching no listed font, selects the default entry. Setting
        // the property already runs OnMessagesFontFamilyChanged, so the tracker gets this value
        // before InitializeTracking.
        MessagesFontFamily = string.IsNullOrEmpty(config.MessagesFontFamily)
            ? AvailableFonts[0]
            : AvailableFonts.FirstOrDefault(f => !f.IsSeparator && f.FontFamily?.Name == config.MessagesFontFamily)
              ?? AvailableFonts[0];

        // A saved size of zero or less falls back to 13; the controller list uses 12 below.
        MessagesFontSize = config.MessagesFontSize > 0 ? (decimal)config.MessagesFontSize : 13;

        ControllerListFontFamily = string.IsNullOrEmpty(config.ControllerListFontFamily)
            ? AvailableFonts[0]
            : AvailableFonts.FirstOrDefault(f => !f.IsSeparator && f.FontFamily?.Name == config.ControllerListFontFamily)
              ?? AvailableFonts[0];

        ControllerListFontSize = config.ControllerListFontSize > 0 ? (decimal)config.ControllerListFontSize : 12;

        // This order sets the layout: with twelve options, the first six form the left column and
        // the rest form the right.
        MessageColors = new ObservableCollection<MessageColorOption>
        {
            new(MessageColorRole.Server, config.ServerMessageColor),
            new(MessageColorRole.IncomingPrivate, config.IncomingPrivateMessageColor),
            new(MessageColorRole.OutgoingPrivate, config.OutgoingPrivateMessageColor),
            new(MessageColorRole.IncomingRadioPrimary, config.IncomingRadioPrimaryMessageColor),
            new(MessageColorRole.IncomingRadioSecondary, config.IncomingRadioSecondaryMessageColor),
            new(MessageColorRole.OutgoingRadio, config.OutgoingRadioMessageColor),
            new(MessageColorRole.Broadcast, config.BroadcastMessageColor),
            new(MessageColorRole.Wallop, config.WallopMessageColor),
            new(MessageColorRole.Info, config.InfoMessageColor),
            new(MessageColorRole.Notes, config.NotesMessageColor),
            new(MessageColorRole.Warning, config.WarningMessageColor),
            new(MessageColorRole.Error, config.ErrorMessageColor),
        };

        // Subscribed after construction, so the initial values trigger no tracking calls here.
        foreach (MessageColorOption option in MessageColors)
        {
            option.PropertyChanged += OnMessageColorPropertyChanged;
        }

        _messageColorOptionsLeftColumn = MessageColors.Take(6).ToList();
        _messageColorOptionsRightColumn = MessageColors.Skip(6).ToList();
        MessageColorRows = BuildMessageColorRows(MessageColors);

        InitializeTracking();
    }

    public ObservableCollection<MessageColorOption> MessageColors { get; }

    public IReadOnlyList<MessageColorRow> MessageColorRows { get; }

    public void ApplyChanges()
    {
        _changeTracker.ApplyChangesIfNeeded();
    }

    public void Dispose()
    {
        foreach (MessageColorOption option in MessageColors)
        {
            option.PropertyChanged -= OnMessageColorPropertyChanged;
        }
    }

    public string GetMessageColor(MessageColorRole role)
    {
        return MessageColors.First(x => x.Role == role).CurrentColorHex;
    }

    /// <summary>
    /// Each reset sets ColorHex, which reaches the tracker through OnColorHexChanged and the
    /// PropertyChanged handler, like a manual edit.
    /// </summary>
    [RelayCommand]
    public void ResetMessageColorsToDefaults()
    {
        foreach (MessageColorOption option in MessageColors)
        {
            option.ResetToDefault();
        }
    }

    private static IReadOnlyList<FontFamilyOption> BuildFontList()
    {
        // The default goes first so the AvailableFonts[0] fallback finds it. System fonts follow,
        // sorted by name, and none are marked as separators.
        List<FontFamilyOption> list = [FontFamilyOption.CreateDefault()];
        list.AddRange(Avalonia.Media.FontManager.Current.SystemFonts
            .OrderBy(f => f.Name)
            .Select(FontFamilyOption.Create));
        return list;
    }

    private static IReadOnlyList<MessageColorRow> BuildMessageColorRows(IReadOnlyList<MessageColorOption> colors)
    {
        List<MessageColorRow> rows = [];
        // Rows fill column-first: rowCount is half the count rounded up, and row i pairs colors[i]
        // with colors[i + rowCount]. For 12 options this gives 6 rows, pairing 0 with 6 through 5
        // with 11. For 5 options it gives 3 rows, and row 2 gets a null right cell.
        int rowCount = (colors.Count + 1) / 2;

        for (int i = 0; i < rowCount; i++)
        {
            int rightIndex = i + rowCount;
            rows.Add(new MessageColorRow(
                colors[i],
                rightIndex < colors.Count ? colors[rightIndex] : null));
        }

        return rows;
    }

    /// <summary>
    /// For the Server role this gives "MessageColors.Server". InitializeTracking and
    /// OnMessageColorPropertyChanged must produce the same key.
    /// </summary>
    private static string GetMessageColorTrackingKey(MessageColorOption messageColor)
    {
        return $"{nameof(MessageColors)}.{messageColor.Role}";
    }

    /// <summary>
    /// Passes each item's starting value to the tracker, using the same keys and value forms as the
    /// change handlers: font name, decimal size and normalized hex.
    /// </summary>
    private void InitializeTracking()
    {
        _changeTracker.TrackChange(nameof(MessagesFontFamily), MessagesFontFamily?.FontFamily?.Name);
        _changeTracker.TrackChange(nameof(MessagesFontSize), MessagesFontSize);
        _changeTracker.TrackChange(nameof(ControllerListFontFamily), ControllerListFontFamily?.FontFamily?.Name);
        _changeTracker.TrackChange(nameof(ControllerListFontSize), ControllerListFontSize);

        foreach (MessageColorOption messageColor in MessageColors)
        {
            _changeTracker.TrackChange(GetMessageColorTrackingKey(messageColor), messageColor.CurrentColorHex);
        }
    }

    private void OnMessageColorPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only CurrentColorHex is forwarded, because it is the normalized form used at
        // initialization. Changes to Color and ColorHex both raise it.
        if (sender is MessageColorOption messageColor && e.PropertyName == nameof(MessageColorOption.CurrentColorHex))
        {
            _changeTracker.TrackChange(GetMessageColorTrackingKey(messageColor), messageColor.CurrentColorHex);
        }
    }

    partial void OnMessagesFontFamilyChanged(FontFamilyOption value) =>
        _changeTracker.TrackChange(nameof(MessagesFontFamily), value?.FontFamily?.Name);

    partial void OnMessagesFontSizeChanged(decimal value) =>
        _changeTracker.TrackChange(nameof(MessagesFontSize), value);

    partial void OnControllerListFontFamilyChanged(FontFamilyOption value) =>
        _changeTracker.TrackChange(nameof(ControllerListFontFamily), value?.FontFamily?.Name);

    partial void OnControllerListFontSizeChanged(decimal value) =>
        _changeTracker.TrackChange(nameof(ControllerListFontSize), value);
}
