namespace Quamerio.Miretro.Events;

/// <summary>
/// Clears the messages tab whose header is TabName.
/// </summary>
public record ClearMessagesTab(
    string TabName,
    bool isFromCommand);
