/*
 * Holds the installer's user settings and stores them as JSON at PathProvider.MiretroConfigFile.
 * LoadConfig copies the fields of a deserialized instance onto this object, and SaveConfig writes
 * the whole current state back. Calling SaveConfig without a prior LoadConfig replaces the stored
 * values with whatever is in memory. Password always holds Base64 TripleDES ciphertext, and
 * PasswordDecrypted converts to and from it on each access.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using mireTro.Installer.Io;

namespace mireTro.Installer.Config;

public class MiretroConfig : IMiretroConfig
{
    public string Name { get; set; } = "";
    public string UserId { get; set; } = "";
    public string Password { get; set; } = "";

    /// <summary>
    /// Preserved unknown JSON properties for round-trip forward compatibility.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? ExtraData { get; set; }

    /// <summary>
    /// Left out of JSON so that only the ciphertext in Password is written; each read decrypts
    /// again.
    /// </summary>
    [JsonIgnore]
    public string PasswordDecrypted
    {
        get => Decrypt(Password);
        set => Password = Encrypt(value);
    }

    private static string EncryptionKey => "<ENCRYPTION_KEY_PLACEHOLDER>";

    public void LoadConfig()
    {
        // A missing file leaves every property unchanged, which means empty strings on a new
        // instance.
        if (!File.Exists(PathProvider.MiretroConfigFile))
            return;

        var json = File.ReadAllText(PathProvider.MiretroConfigFile);
        var config = JsonSerializer.Deserialize(json, SourceGenerationContext.NewDefault.MiretroConfig);
        if (config == null)
            return;

        // ExtraData is copied as well, so unknown properties read here are written back by
        // SaveConfig.
        Name = config.Name;
        UserId = config.UserId;
        Password = config.Password;
        ExtraData = config.ExtraData;
    }

    public void SaveConfig()
    {
        var json = JsonSerializer.Serialize(this, SourceGenerationContext.NewDefault.MiretroConfig);
        File.WriteAllText(PathProvider.MiretroConfigFile, json);
    }

    private static string Encrypt(string value)
    {
        if (string.IsNullOrEmpty(value))
            return "";

        using var tripleDes = TripleDES.Create();
        // MD5 gives 16 bytes, which become the TripleDES key; Decrypt builds it the same way, so
        // the two methods must stay in step. With the default padding, a 5-byte password fills one
        // 8-byte block, which becomes 12 Base64 characters.
        var keyBytes = MD5.HashData(Encoding.UTF8.GetBytes(EncryptionKey));
        tripleDes.Key = keyBytes;
        tripleDes.Mode = CipherMode.ECB;

        var payload = Encoding.UTF8.GetBytes(value);
        var encrypted = tripleDes.CreateEncryptor().TransformFinalBlock(payload, 0, payload.Length);
        return Convert.ToBase64String(encrypted);
    }

    private static string Decrypt(string value)
    {
        try
        {
            if (string.IsNullOrEmpty(value))
                return "";

            using var tripleDes = TripleDES.Create();
            var keyBytes = MD5.HashData(Encoding.UTF8.GetBytes(EncryptionKey));
            tripleDes.Key = keyBytes;
            tripleDes.Mode = CipherMode.ECB;

            var decrypted = tripleDes
                .CreateDecryptor()
                .TransformFinalBlock(Convert.FromBase64String(value), 0, Convert.FromBase64String(value).Length);

            return Encoding.UTF8.GetString(decrypted);
        }
        catch
        {
            // Invalid Base64, a different key or bad padding all land here, so a damaged Password
            // reads as empty instead of throwing.
            return "";
        }
    }
}
