using System.IO;
using System.IO.Compression;

namespace mireTro.Installer.Io;

/// <summary>
///     Opens zip archives packaged inside the update file.
/// </summary>
public static class PackageArchive
{
    /// <summary>
    ///     Opens an update package for reading, reporting a damaged package in plain terms
    ///     instead of a .NET exception. Nothing has been changed on the computer when this
    ///     fails, so it is always safe to simply download the installer again.
    /// </summary>
    /// <param name="stream">
    ///     The package entry to open.
    /// </param>
    /// <param name="description">
    ///     Which package is damaged, for the message.
    /// </param>
    /// <returns>
    ///     The open archive.
    /// </returns>
    public static ZipArchive Open(Stream stream, string description)
    {
        // Only InvalidDataException is translated; other stream errors propagate unchanged.
        try
        {
            return new ZipArchive(stream);
        }
        catch (InvalidDataException ex)
        {
            // The original exception stays as the inner exception so logs keep the technical
            // cause.
            throw new InvalidDataException(
                $"The {description} inside this installer is damaged or incomplete, so the update " +
                $"was stopped. No installed files were changed. Please download the installer again from download-site.example.",
                ex);
        }
    }
}
