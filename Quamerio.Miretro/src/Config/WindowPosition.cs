namespace Quamerio.Miretro.Config;

/// <summary>
/// A full screen window is saved with zero size.
/// </summary>
public record WindowPosition(int X, int Y, double Width, double Height, bool FullScreen);
