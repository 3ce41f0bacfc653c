/*
 * Extracts zip entries into a directory asynchronously and rejects any entry whose resolved path
 * falls outside the destination. ValidateDestinationDirectory runs first. It requires an absolute
 * path with an existing root, creates the directory, and proves write access with a temporary
 * file. Entries are then handled in archive order: directory entries are created, file entries are
 * streamed to disk, and existing files are kept when overwrite is false. Progress reports the
 * percentage of entries handled, skipped files included.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace mireTro.Installer.Io;

/// <summary>
/// Extension methods for ZipArchive to add missing functionality.
/// </summary>
public static class ZipArchiveExtensions
{
    /// <summary>
    /// Extracts the contents of a ZipArchive to a directory.
    /// </summary>
    /// <param name="archive">The ZipArchive to extract.</param>
    /// <param name="destinationDirectory">The destination directory path.</param>
    /// <param name="overwrite">Whether to overwrite existing files.</param>
    /// <param name="progress">Optional progress reporter.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public static async Task ExtractToDirectoryAsync(this ZipArchive archive, string destinationDirectory, bool overwrite = true, IProgress<int>? progress = null, CancellationToken cancellationToken = default)
    {
        ValidateDestinationDirectory(destinationDirectory);

        // Normalizing the destination lets the containment check below compare like with like.
        var fullDestination = Path.GetFullPath(destinationDirectory);
        var totalEntries = archive.Entries.Count;
        var processedEntries = 0;

        foreach (var entry in archive.Entries)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // GetFullPath resolves ".." segments, so an entry "../x" under "C:\dest" resolves to
            // "C:\x" and then fails the check.
            var fullPath = Path.GetFullPath(Path.Combine(fullDestination, entry.FullName));

            // The appended separator stops "C:\dest2\f" from passing as inside "C:\dest". The
            // equality test allows an entry that resolves to the destination itself.
            if (!fullPath.StartsWith(fullDestination + Path.DirectorySeparatorChar, StringComparison.Ordinal) &&
                !string.Equals(fullPath, fullDestination, StringComparison.Ordinal))
            {
                throw new InvalidOperationException($"ZIP entry '{entry.FullName}' would extract outside the destination directory.");
            }

            // An entry whose FullName ends with a separator has an empty Name and is treated as a
            // directory.
            if (string.IsNullOrEmpty(entry.Name))
            {
                Directory.CreateDirectory(fullPath);
            }
            else
            {
                // The parent directory is created because archives can list files without separate
                // directory entries.
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);

                if (!overwrite && File.Exists(fullPath))
                {
                    processedEntries++;
                    // Skipped files still count toward progress. For example, 3 of 8 entries gives
                    // 37.5, which the cast truncates to 37.
                    progress?.Report((int)(((double)processedEntries / totalEntries) * 100));
                    continue;
                }

                await using var entryStream = entry.Open();
                // File.Create truncates an existing file, which is how overwriting takes effect.
                await using var outputStream = File.Create(fullPath);
                await entryStream.CopyToAsync(outputStream, cancellationToken);
            }

            processedEntries++;
            progress?.Report((int)(((double)processedEntries / totalEntries) * 100));
        }
    }

    internal static void ValidateDestinationDirectory(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("Destination path is null or empty.", nameof(path));
        }

        if (!Path.IsPathRooted(path))
        {
            throw new ArgumentException($"Destination path '{path}' must be an absolute path.", nameof(path));
        }

        foreach (var invalidChar in Path.GetInvalidPathChars())
        {
            if (path.Contains(invalidChar))
            {
                throw new ArgumentException($"Destination path contains invalid character '{invalidChar}'.", nameof(path));
            }
        }

        var root = Path.GetPathRoot(path);
        // A missing root, such as an unmounted drive letter, is rejected here before any directory
        // is created.
        if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
        {
            throw new ArgumentException($"Destination path '{path}' has an invalid drive or root.", nameof(path));
        }

        try
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // A random file name avoids touching existing files. Creating and then deleting it
            // proves write access before any extraction starts.
            var probe = Path.Combine(path, Path.GetRandomFileName());
            using (File.Create(probe))
            {
            }

            File.Delete(probe);
        }
        catch (Exception ex)
        {
            var message = $"Destination directory '{path}' is not writable.";
            // The administrator hint is added only for paths under Program Files, where writing
            // without elevation commonly fails.
            if (path.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringComparison.OrdinalIgnoreCase))
            {
                message += " Run the installer as Administrator or choose a folder under your user profile.";
            }

            throw new IOException(message, ex);
        }
    }
}
