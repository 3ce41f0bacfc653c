using System.Text.RegularExpressions;

namespace Quamerio.Miretro.Config;

/// <summary>
/// Each message colour's default, its name in the settings and its application resource key.
/// Colours are kept as "#RRGGBB".
/// </summary>
public static partial class MessageColorDefaults
{
    private static readonly Dictionary<MessageColorRole, (string Name, string Color)> Roles = new()
    {
        [MessageColorRole.Server] = ("Server", "#6EC1E4"),
        [MessageColorRole.IncomingPrivate] = ("Incoming Private", "#F0AD4E"),
        [MessageColorRole.OutgoingPrivate] = ("Outgoing Private", "#D9D9D9"),
        [MessageColorRole.IncomingRadioPrimary] = ("Incoming Radio (Primary)", "#FFFFFF"),
        [MessageColorRole.IncomingRadioSecondary] = ("Incoming Radio (Secondary)", "#A9A9A9"),
        [MessageColorRole.OutgoingRadio] = ("Outgoing Radio", "#8FD19E"),
        [MessageColorRole.Broadcast] = ("Broadcast", "#FF8C42"),
        [MessageColorRole.Wallop] = ("Wallop", "#FF6F91"),
        [MessageColorRole.Info] = ("Info", "#BDBEBF"),
        [MessageColorRole.Notes] = ("Notes", "#F6F6F6"),
        [MessageColorRole.Warning] = ("Warning", "#FFD166"),
        [MessageColorRole.Error] = ("Error", "#EF476F")
    };

    public static string GetDisplayName(MessageColorRole role) => Roles[role].Name;

    public static string GetDefault(MessageColorRole role) => Roles[role].Color;

    public static string GetResourceKey(MessageColorRole role) => $"{role}MessageColor";

    /// <summary>
    /// "#RRGGBB" in upper case, with or without the '#'; anything else gives the role's default.
    /// </summary>
    public static string NormalizeHex(string? colorHex, MessageColorRole role)
    {
        var hex = colorHex?.Trim().TrimStart('#') ?? string.Empty;
        return HexColor().IsMatch(hex) ? "#" + hex.ToUpperInvariant() : GetDefault(role);
    }

    [GeneratedRegex("^[0-9A-Fa-f]{6}$")]
    private static partial Regex HexColor();
}
