/*
 * Copies the appearance settings of an IMiretroConfig into the running Avalonia application's
 * resource dictionary, then raises Changed. Apply works out the two font families and sizes and
 * writes one brush per message colour role through SetMessageColor. Changed fires only after every
 * resource is written, so listeners read a complete set.
 */
using System;
using Avalonia;
using Avalonia.Media;
using Quamerio.Miretro.Config;

namespace Quamerio.Miretro.Ui;

public static class AppearanceResources
{
    /// <summary>
    /// Raised at the end of each Apply that finds a running application. An Apply with no
    /// application raises nothing.
    /// </summary>
    public static event Action Changed;

    public static void Apply(IMiretroConfig config)
    {
        if (Application.Current == null)
            return;

        // An empty font name in the config falls back to the theme's "Monospace" resource, but
        // only when that resource exists and is a FontFamily; otherwise FontFamily.Default is
        // used.
        var themeMonospaceFont = Application.Current.Resources.TryGetResource("Monospace", null, out var monospace)
                                 && monospace is FontFamily monospaceFont
            ? monospaceFont
            : FontFamily.Default;
        var messagesFont = string.IsNullOrEmpty(config.MessagesFontFamily)
            ? themeMonospaceFont
            : new FontFamily(config.MessagesFontFamily);
        var controllerListFont = string.IsNullOrEmpty(config.ControllerListFontFamily)
            ? themeMonospaceFont
            : new FontFamily(config.ControllerListFontFamily);

        Application.Current.Resources["MessagesFontFamily"] = messagesFont;
        // Sizes of zero or less fall back to defaults: 13.0 for messages here and 12.0 for the
        // controller list below.
        Application.Current.Resources["MessagesFontSize"] = config.MessagesFontSize > 0 ? config.MessagesFontSize : 13.0;

        Application.Current.Resources["ControllerListFontFamily"] = controllerListFont;
        Application.Current.Resources["ControllerListFontSize"] =
            config.ControllerListFontSize > 0 ? config.ControllerListFontSize : 12.0;

        SetMessageColor(MessageColorRole.Server, config.ServerMessageColor);
        SetMessageColor(MessageColorRole.IncomingPrivate, config.IncomingPrivateMessageColor);
        SetMessageColor(MessageColorRole.OutgoingPrivate, config.OutgoingPrivateMessageColor);
        SetMessageColor(MessageColorRole.IncomingRadioPrimary, config.IncomingRadioPrimaryMessageColor);
        SetMessageColor(MessageColorRole.IncomingRadioSecondary, config.IncomingRadioSecondaryMessageColor);
        SetMessageColor(MessageColorRole.OutgoingRadio, config.OutgoingRadioMessageColor);
        SetMessageColor(MessageColorRole.Broadcast, config.BroadcastMessageColor);
        SetMessageColor(MessageColorRole.Wallop, config.WallopMessageColor);
        SetMessageColor(MessageColorRole.Info, config.InfoMessageColor);
        SetMessageColor(MessageColorRole.Notes, config.NotesMessageColor);
        SetMessageColor(MessageColorRole.Warning, config.WarningMessageColor);
        SetMessageColor(MessageColorRole.Error, config.ErrorMessageColor);

        Changed?.Invoke();
    }

    private static void SetMessageColor(MessageColorRole role, string? colorHex)
    {
        var normalized = MessageColorDefaults.NormalizeHex(colorHex, role);
        // Application.Current is non-null here because Apply, the only caller, returns early when
        // it is null. Color.Parse throws on a string it cannot read, which stops Apply before
        // Changed is raised.
        Application.Current!.Resources[MessageColorDefaults.GetResourceKey(role)] = new SolidColorBrush(Color.Parse(normalized));
    }
}
