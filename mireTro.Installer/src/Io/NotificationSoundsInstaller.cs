/*
 * Copies the eight listed notification WAV files into PathProvider's Sounds folder, so the app
 * data path must be set first. CopyToAppData prefers a Sounds folder next to the running program
 * and falls back to resources embedded in this assembly when that folder or any listed file is
 * absent.
 */
using System;
using System.IO;

namespace mireTro.Installer.Io;

public static class NotificationSoundsInstaller
{
    /// <summary>
    /// This one list drives both the disk copy and the embedded fallback.
    /// </summary>
    private static readonly string[] SoundFiles =
    [
        "Alert.wav",
        "Broadcast.wav",
        "DirectRadioMessage.wav",
        "Error.wav",
        "NewMessage.wav",
        "PrivateMessage.wav",
        "RadioMessage.wav",
        "SELCAL.wav"
    ];

    public static void CopyToAppData()
    {
        Directory.CreateDirectory(PathProvider.SoundsFolderPath);

        if (TryCopyBundledFilesFromDisk())
            return;

        CopyEmbeddedResources();
    }

    private static bool TryCopyBundledFilesFromDisk()
    {
        var sourceDirectory = Path.Combine(AppContext.BaseDirectory, "Sounds");
        if (!Directory.Exists(sourceDirectory))
            return false;

        foreach (var fileName in SoundFiles)
        {
            var sourcePath = Path.Combine(sourceDirectory, fileName);
            // A missing file stops the disk copy part-way; files already copied stay, and the
            // embedded fallback then rewrites all eight.
            if (!File.Exists(sourcePath))
                return false;

            var targetPath = Path.Combine(PathProvider.SoundsFolderPath, fileName);
            // Overwrite is on, so a repeat install replaces earlier copies.
            File.Copy(sourcePath, targetPath, true);
        }

        return true;
    }

    private static void CopyEmbeddedResources()
    {
        var assembly = typeof(NotificationSoundsInstaller).Assembly;

        foreach (var fileName in SoundFiles)
        {
            var resourceName = $"mireTro.Installer.Sounds.{fileName}";
            using var embeddedStream = assembly.GetManifestResourceStream(resourceName);
            // Throws after the earlier sounds in the list were already written.
            if (embeddedStream is null)
                throw new FileNotFoundException($"Could not find bundled notification sound resource '{resourceName}'.");

            using var fileStream = File.Create(Path.Combine(PathProvider.SoundsFolderPath, fileName));
            embeddedStream.CopyTo(fileStream);
        }
    }
}
