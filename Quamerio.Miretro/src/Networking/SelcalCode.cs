namespace Quamerio.Miretro.Networking;

/// <summary>
/// A SELCAL code is made of the letters A to S without I, N and O.
/// </summary>
public static class SelcalCode
{
    public static bool IsAllowedCharacter(char c) => c is >= 'A' and <= 'S' and not ('I' or 'N' or 'O');
}
