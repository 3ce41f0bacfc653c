/*
 * Declares every user setting the client keeps (account, release channel, window and last
 * connection, simulator port, audio devices and levels, alert switches, fonts and message
 * colours), plus LoadConfig and SaveConfig, which move them to and from the settings file. The
 * container hands out one MiretroConfig for it, so all consumers share the same values.
 */
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Updates;

namespace Quamerio.Miretro.Config;

public interface IMiretroConfig
{
    string Name { get; set; }
    string UserId { get; set; }
    /// <summary>
    /// Reads and writes Password through encryption; an empty or unreadable stored value reads as
    /// an empty string.
    /// </summary>
    string PasswordDecrypted { get; set; }
    string HomeAirport { get; set; }
    UpdateChannel ReleaseChannel { get; set; }
    WindowPosition? MainWindowPosition { get; set; }
    ConnectInfo? RecentConnection { get; set; }
    bool KeepVisible { get; set; }
    bool AutomaticModeC { get; set; }
    int XplanePort { get; set; }
    /// <summary>
    /// True when UserId, Name or the stored Password is null or whitespace.
    /// </summary>
    bool IsConfigRequired { get; }

    string? AudioBackend { get; set; }
    string? CaptureDeviceId { get; set; }
    string? HeadsetDeviceId { get; set; }
    string? SpeakerDeviceId { get; set; }
    string? NotificationSoundsAudioDeviceId { get; set; }
    int MicrophoneGain { get; set; }
    int Com1Volume { get; set; }
    int Com2Volume { get; set; }
    bool Com1OnHeadset { get; set; }
    bool Com2OnHeadset { get; set; }
    bool DisableAudioEffects { get; set; }
    bool HfSquelchEnabled { get; set; }
    bool IncomingAgcEnabled { get; set; }
    bool SplitAudioChannels { get; set; }

    bool AlertDirectRadioMessage { get; set; }
    bool AlertDisconnected { get; set; }
    bool AlertNetworkBroadcast { get; set; }
    bool AlertPrivateMessage { get; set; }
    bool AlertRadioMessage { get; set; }
    bool AlertSelcalNotification { get; set; }

    string? MessagesFontFamily { get; set; }
    double MessagesFontSize { get; set; }
    string? ControllerListFontFamily { get; set; }
    double ControllerListFontSize { get; set; }

    /// <summary>
    /// Each name equals MessageColorDefaults.GetResourceKey of its role; for example, Wallop gives
    /// WallopMessageColor.
    /// </summary>
    string? ServerMessageColor { get; set; }
    string? IncomingPrivateMessageColor { get; set; }
    string? OutgoingPrivateMessageColor { get; set; }
    string? IncomingRadioPrimaryMessageColor { get; set; }
    string? IncomingRadioSecondaryMessageColor { get; set; }
    string? OutgoingRadioMessageColor { get; set; }
    string? BroadcastMessageColor { get; set; }
    string? WallopMessageColor { get; set; }
    string? InfoMessageColor { get; set; }
    string? NotesMessageColor { get; set; }
    string? WarningMessageColor { get; set; }
    string? ErrorMessageColor { get; set; }

    /// <summary>
    /// A file holding the JSON literal null leaves every setting as it was.
    /// </summary>
    void LoadConfig();
    void SaveConfig();
}
