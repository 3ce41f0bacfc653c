using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Updates;

namespace Quamerio.Miretro.Config;

/// <summary>
/// The settings in MiretroConfig.json, the file the installer also writes; the password is kept
/// encrypted the same way as there, so either program reads what the other saved.
/// </summary>
public class MiretroConfig : IMiretroConfig
{
    public string Name { get; set; } = "";
    public string UserId { get; set; } = "";
    public string Password { get; set; } = "";
    public string HomeAirport { get; set; } = "";
    public UpdateChannel ReleaseChannel { get; set; } = UpdateChannel.Stable;
    public WindowPosition? MainWindowPosition { get; set; }
    public ConnectInfo? RecentConnection { get; set; }
    public bool KeepVisible { get; set; }
    public bool AutomaticModeC { get; set; } = true;
    // The local UDP port the simulator plugin listens on.
    public int XplanePort { get; set; } = 53100;

    public string? AudioBackend { get; set; }
    public string? CaptureDeviceId { get; set; }
    public string? HeadsetDeviceId { get; set; }
    public string? SpeakerDeviceId { get; set; }
    public string? NotificationSoundsAudioDeviceId { get; set; }
    public int MicrophoneGain { get; set; }
    public int Com1Volume { get; set; } = 100;
    public int Com2Volume { get; set; } = 100;
    public bool Com1OnHeadset { get; set; }
    public bool Com2OnHeadset { get; set; }
    public bool DisableAudioEffects { get; set; }
    public bool HfSquelchEnabled { get; set; }
    public bool IncomingAgcEnabled { get; set; }
    public bool SplitAudioChannels { get; set; }

    public bool AlertDirectRadioMessage { get; set; } = true;
    public bool AlertDisconnected { get; set; } = true;
    public bool AlertNetworkBroadcast { get; set; } = true;
    public bool AlertPrivateMessage { get; set; } = true;
    public bool AlertRadioMessage { get; set; } = true;
    public bool AlertSelcalNotification { get; set; } = true;

    // Zero means unset; the readers then use their own default size.
    public string? MessagesFontFamily { get; set; }
    public double MessagesFontSize { get; set; }
    public string? ControllerListFontFamily { get; set; }
    public double ControllerListFontSize { get; set; }

    // Null means the default colour of that message type.
    public string? ServerMessageColor { get; set; }
    public string? IncomingPrivateMessageColor { get; set; }
    public string? OutgoingPrivateMessageColor { get; set; }
    public string? IncomingRadioPrimaryMessageColor { get; set; }
    public string? IncomingRadioSecondaryMessageColor { get; set; }
    public string? OutgoingRadioMessageColor { get; set; }
    public string? BroadcastMessageColor { get; set; }
    public string? WallopMessageColor { get; set; }
    public string? InfoMessageColor { get; set; }
    public string? NotesMessageColor { get; set; }
    public string? WarningMessageColor { get; set; }
    public string? ErrorMessageColor { get; set; }

    [JsonIgnore]
    public string PasswordDecrypted
    {
        get => Decrypt(Password);
        set => Password = Encrypt(value);
    }

    /// <summary>
    /// Without an id, password and name the client cannot sign in, so settings must be filled in
    /// first.
    /// </summary>
    [JsonIgnore]
    public bool IsConfigRequired =>
        string.IsNullOrWhiteSpace(UserId) || string.IsNullOrWhiteSpace(Password) || string.IsNullOrWhiteSpace(Name);

    private static string EncryptionKey => "<ENCRYPTION_KEY_PLACEHOLDER>";

    /// <summary>
    /// A missing file throws FileNotFoundException; the caller then saves the defaults.
    /// </summary>
    public void LoadConfig()
    {
        var json = File.ReadAllText(PathProvider.MiretroConfigFile!);
        var typeInfo = SourceGenerationContext.NewDefault.MiretroConfig;
        var config = JsonSerializer.Deserialize(json, typeInfo);
        if (config == null)
            return;

        // Every serialized setting is copied onto this instance, which the container hands out.
        foreach (var property in typeInfo.Properties)
        {
            property.Set?.Invoke(this, property.Get?.Invoke(config));
        }
    }

    public void SaveConfig()
    {
        var json = JsonSerializer.Serialize(this, SourceGenerationContext.NewDefault.MiretroConfig);
        File.WriteAllText(PathProvider.MiretroConfigFile!, json);
    }

    // TripleDES in ECB mode, keyed with the MD5 of the key, stored as Base64.
    private static TripleDES CreateCipher()
    {
        var tripleDes = TripleDES.Create();
        tripleDes.Key = MD5.HashData(Encoding.UTF8.GetBytes(EncryptionKey));
        tripleDes.Mode = CipherMode.ECB;
        return tripleDes;
    }

    private static string Encrypt(string value)
    {
        if (string.IsNullOrEmpty(value))
            return "";

        using var cipher = CreateCipher();
        var payload = Encoding.UTF8.GetBytes(value);
        return Convert.ToBase64String(cipher.CreateEncryptor().TransformFinalBlock(payload, 0, payload.Length));
    }

    private static string Decrypt(string value)
    {
        if (string.IsNullOrEmpty(value))
            return "";

        try
        {
            using var cipher = CreateCipher();
            var payload = Convert.FromBase64String(value);
            return Encoding.UTF8.GetString(cipher.CreateDecryptor().TransformFinalBlock(payload, 0, payload.Length));
        }
        catch (Exception e) when (e is FormatException or CryptographicException)
        {
            // A password that cannot be read counts as none, as in the installer.
            return "";
        }
    }
}
