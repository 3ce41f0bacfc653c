using System.IO.Compression;
using System.Security.Cryptography;

namespace mireTro.Installer.Io
{
    /// <summary>
    /// Replaces the mireTro plugin's files in one plugins directory as an
    /// all-or-nothing operation: every entry is first extracted to a sibling
    /// staging file, then Commit moves each previous file aside under a fresh
    /// backup name and moves the staged file into its place. If any step of
    /// Commit fails, Rollback puts the previous files back. Finish deletes the
    /// backups; a backup that is still in use stays and is removed by a later
    /// update's sweep.
    /// </summary>
    public sealed class PluginUpdateTransaction : IDisposable
    {
        private enum State { Staged, Committed, RolledBack, Finished }

        private State _state = State.Staged;
        private readonly List<Item> _items = new();
        private readonly List<string> _createdDirectories = new();

        private PluginUpdateTransaction(string pluginsDirectory) { PluginsDirectory = pluginsDirectory; }

        public string PluginsDirectory { get; }

        /// <summary>Entries whose content is already identical; nothing is staged for them.</summary>
        public int UnchangedCount => _items.Count(i => i.Unchanged);
        public bool HasChanges => _items.Any(i => !i.Unchanged);

        public static async Task<PluginUpdateTransaction> StageAsync(
            ZipArchive archive,
            string pluginsDirectory,
            IProgress<int>? progress = null,
            CancellationToken cancellationToken = default)
        {
            // This runs before any directory or file is touched, so a package without a plugin
            // binary leaves the folder untouched.
            if (!archive.Entries.Any(e => !string.IsNullOrEmpty(e.Name) &&
                                          e.Name.EndsWith(".xpl", StringComparison.OrdinalIgnoreCase)))
                throw new InvalidDataException("The plugin package does not contain an .xpl plugin binary.");

            ZipArchiveExtensions.ValidateDestinationDirectory(pluginsDirectory);

            var fullDirectory = Path.GetFullPath(pluginsDirectory);
            var transaction = new PluginUpdateTransaction(fullDirectory);
            try
            {
                await transaction.StageCoreAsync(archive, progress, cancellationToken).ConfigureAwait(false);
                return transaction;
            }
            catch
            {
                // A failure while staging removes what was staged and any directories created
                // before the exception propagates.
                transaction.Dispose();
                throw;
            }
        }

        public void Commit()
        {
            // A transaction commits at most once, and never after a rollback or finish.
            if (_state != State.Staged)
                throw new InvalidOperationException($"Cannot commit a transaction that is {_state}.");

            Serilog.Log.Information("Replacing {Count} plugin file(s) in {Directory} ({Unchanged} already up to date)",
                _items.Count(i => !i.Unchanged), PluginsDirectory, UnchangedCount);

            try
            {
                foreach (var item in _items.Where(i => !i.Unchanged))
                {
                    // Move the previous file aside to a fresh sibling backup
                    // name instead of overwriting it.
                    if (File.Exists(item.Destination))
                    {
                        // A fresh suffix per commit means a backup from an earlier run that could
                        // not be deleted never blocks this move. The ".miretro-old-" part must
                        // match the pattern SweepLeftovers looks for.
                        item.BackupPath = item.Destination + ".miretro-old-" + Guid.NewGuid().ToString("N")[..8];
                        File.Move(item.Destination, item.BackupPath);
                    }
                    File.Move(item.StagedPath, item.Destination);
                    // This is set only after the staged file is in place, so Rollback deletes a
                    // destination only when this transaction put it there.
                    item.Installed = true;
                    Serilog.Log.Debug("Replaced {File}", item.Destination);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Replacing plugin files failed; restoring the previous plugin files");
                Rollback();
                // The previous files have been restored by this point. The original exception is
                // kept as the inner exception.
                throw new IOException("Could not replace the mireTro plugin files: " + ex.Message, ex);
            }

            // The state changes only after every move has succeeded. A failure partway leaves it
            // to Rollback instead.
            _state = State.Committed;
        }

        public void Rollback()
        {
            // Rollback runs only once. Commit's failure path calls it while the state is still
            // Staged, so a later Dispose finds RolledBack and does nothing.
            if (_state is State.RolledBack or State.Finished)
                return;

            // Restores in reverse commit order. A backup wins over deletion, so a replaced file
            // gets its old content back. A file that had no previous copy but was moved in is
            // deleted. Unchanged items have neither a backup nor Installed set, so only their
            // staged leftover is removed.
            foreach (var item in _items.AsEnumerable().Reverse())
            {
                try
                {
                    if (item.BackupPath is not null && File.Exists(item.BackupPath))
                        File.Move(item.BackupPath, item.Destination, overwrite: true);
                    else if (item.Installed)
                        File.Delete(item.Destination);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Could not restore {File}; the backup is at {Backup}",
                        item.Destination, item.BackupPath);
                }

                DeleteQuietly(item.StagedPath);
            }

            RemoveCreatedDirectories();
            _state = State.RolledBack;
        }

        /// <summary>
        /// Removes the backups after a successful commit. Best-effort: a
        /// backup that is still in use survives and is removed by the next
        /// update's sweep.
        /// </summary>
        public void Finish()
        {
            // Backups are deleted only after a successful commit. Any other state keeps them
            // available for restoring.
            if (_state != State.Committed)
                return;

            foreach (var backup in _items.Select(i => i.BackupPath).OfType<string>())
            {
                try
                {
                    File.Delete(backup);
                }
                catch (Exception ex)
                {
                    // A backup that cannot be deleted is not an error. The commit has already
                    // succeeded, and the next sweep retries.
                    Serilog.Log.Information("Leaving {Backup} in place (still in use: {Reason}); it is removed by the next update",
                        backup, ex.Message);
                }
            }

            _state = State.Finished;
        }

        public void Dispose()
        {
            // Dispose undoes only an uncommitted transaction. After Commit, disposing keeps the
            // new files, and backups remain until Finish or a later sweep.
            if (_state == State.Staged)
                Rollback();
        }

        /// <summary>
        /// Removes files left behind by an earlier update that was interrupted
        /// (staged `.miretro-new` files or moved-aside `.miretro-old-*`
        /// backups). Staging calls this once per directory, before anything
        /// is staged in it. Best-effort: a file that cannot be deleted stays
        /// for a later sweep.
        /// </summary>
        internal static void SweepLeftovers(string directory)
        {
            try
            {
                // Only the top level of this directory is searched. Each staged subdirectory gets
                // its own sweep from StageCoreAsync.
                foreach (var file in Directory.EnumerateFiles(directory)
                             .Where(f => f.EndsWith(".miretro-new", StringComparison.Ordinal) ||
                                         Path.GetFileName(f).Contains(".miretro-old-", StringComparison.Ordinal)))
                    DeleteQuietly(file);
            }
            catch (Exception ex)
            {
                Serilog.Log.Debug(ex, "Could not sweep leftovers in {Directory}", directory);
            }
        }

        private static void DeleteQuietly(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch
            {
                // Best effort: the next sweep retries.
            }
        }

        private static bool SameContent(string existingPath, string stagedPath)
        {
            try
            {
                var existing = new FileInfo(existingPath);
                var staged = new FileInfo(stagedPath);
                // Different lengths cannot match, which skips hashing both files.
                if (existing.Length != staged.Length)
                    return false;

                using var a = File.OpenRead(existingPath);
                using var b = File.OpenRead(stagedPath);
                return SHA256.HashData(a).SequenceEqual(SHA256.HashData(b));
            }
            catch
            {
                // Any read failure counts as changed, so the file is staged and replaced instead
                // of skipped.
                return false;
            }
        }

        /// <summary>
        /// Extracts the archive into per-file sibling staging names. ZIP
        /// entries are never extracted into their final locations - a partial
        /// extraction could otherwise corrupt the live plugin.
        /// </summary>
        private async Task StageCoreAsync(ZipArchive archive, IProgress<int>? progress, CancellationToken token)
        {
            // Ordinal comparison matches the ordinal path checks in ResolveDestination.
            var sweptDirectories = new HashSet<string>(StringComparer.Ordinal);
            var total = archive.Entries.Count;
            var processed = 0;

            foreach (var entry in archive.Entries)
            {
                token.ThrowIfCancellationRequested();

                var destination = ResolveDestination(entry.FullName);

                // An entry with an empty Name is a directory entry. Only the directory is created,
                // and no item is recorded for it.
                if (string.IsNullOrEmpty(entry.Name))
                {
                    EnsureDirectory(destination);
                }
                else
                {
                    var directory = Path.GetDirectoryName(destination)!;
                    EnsureDirectory(directory);
                    // The sweep runs before the first file is staged in this directory. Sweeping
                    // later would delete this run's own ".miretro-new" files. The HashSet limits it
                    // to one sweep per directory per transaction.
                    if (sweptDirectories.Add(directory))
                        SweepLeftovers(directory);

                    var staged = destination + ".miretro-new";
                    var item = new Item { Destination = destination, StagedPath = staged };
                    _items.Add(item);

                    await using (var source = entry.Open())
                    {
                        // FileMode.Create truncates a staged file that survived the sweep, so
                        // stale bytes never mix with new content.
                        await using var output = new FileStream(staged, FileMode.Create, FileAccess.Write, FileShare.None);
                        await source.CopyToAsync(output, token).ConfigureAwait(false);
                        await output.FlushAsync(token).ConfigureAwait(false);
                    }

                    // Identical content is marked Unchanged and its staged copy is dropped, so
                    // Commit neither moves nor backs up that file.
                    if (File.Exists(destination) && SameContent(destination, staged))
                    {
                        item.Unchanged = true;
                        DeleteQuietly(staged);
                    }
                }

                processed++;
                // 3 of 8 entries reports 37, truncated. The ".xpl" check guarantees at least one
                // entry, so total is never zero here.
                progress?.Report((int)((double)processed / total * 100));
            }
        }

        /// <summary>
        /// Resolves an entry name to its full destination path and rejects
        /// entries that would land outside the plugins directory.
        /// </summary>
        private string ResolveDestination(string entryName)
        {
            var destination = Path.GetFullPath(Path.Combine(PluginsDirectory, entryName));
            // Appending the separator stops a sibling such as "plugins2" from passing the prefix
            // test. Equality is allowed so a directory entry naming the root itself resolves.
            if (!destination.StartsWith(PluginsDirectory + Path.DirectorySeparatorChar, StringComparison.Ordinal) &&
                !string.Equals(destination, PluginsDirectory, StringComparison.Ordinal))
                throw new InvalidOperationException($"ZIP entry '{entryName}' would extract outside the destination directory.");
            return destination;
        }

        private void EnsureDirectory(string directory)
        {
            // Walk up to the first existing ancestor, then create top-down,
            // recording each ancestor this transaction introduces (shallowest
            // first) so that rollback removes exactly those, deepest-first.
            var missing = new Stack<string>();
            // Paths are pushed deepest-first, so the stack yields shallowest-first. For "a/b/c",
            // where only "a" exists, "a/b" is created before "a/b/c".
            for (var candidate = directory; !string.IsNullOrEmpty(candidate) && !Directory.Exists(candidate); candidate = Path.GetDirectoryName(candidate))
                missing.Push(candidate);

            foreach (var dir in missing)
            {
                Directory.CreateDirectory(dir);
                _createdDirectories.Add(dir);
            }
        }

        /// <summary>
        /// Removes only directories this transaction created, and only when
        /// still empty. Deepest-first, so nested created directories unwind
        /// in order; failures are ignored on purpose.
        /// </summary>
        private void RemoveCreatedDirectories()
        {
            // Reversing the creation order removes children before parents. A parent that still
            // held a created child would not be empty and would be kept.
            foreach (var directory in _createdDirectories.AsEnumerable().Reverse())
            {
                try
                {
                    if (Directory.Exists(directory) && !Directory.EnumerateFileSystemEntries(directory).Any())
                        Directory.Delete(directory);
                }
                catch
                {
                    // Swallowing this is deliberate, not an oversight: leaving
                    // an empty directory behind is cosmetic, and an exception
                    // here would mask the original failure that triggered the
                    // rollback in the first place.
                }
            }
        }

        private sealed class Item
        {
            public required string Destination { get; init; }
            public required string StagedPath { get; init; }
            public bool Unchanged { get; set; }
            public string? BackupPath { get; set; }
            public bool Installed { get; set; }
        }
    }

    /// <summary>
    /// Coordinates one <see cref="PluginUpdateTransaction"/> per X-Plane
    /// folder so a failure in any folder rolls back the others - the
    /// all-or-nothing guarantee across folders as well as within one.
    /// </summary>
    public sealed class PluginUpdateSet : IDisposable
    {
        private readonly List<(string XPlaneFolder, PluginUpdateTransaction Transaction)> _transactions = new();

        public IReadOnlyList<(string XPlaneFolder, PluginUpdateTransaction Transaction)> Transactions => _transactions;

        public static async Task<PluginUpdateSet> StageAsync(
            ZipArchive archive,
            IEnumerable<string> xplaneFolders,
            IProgress<(string XPlaneFolder, int Percentage)>? progress = null,
            CancellationToken cancellationToken = default)
        {
            var set = new PluginUpdateSet();
            try
            {
                foreach (var xplane in xplaneFolders)
                {
                    // Each folder gets its own transaction, staged in order. The first staging
                    // failure disposes those already staged.
                    var pluginsDirectory = Path.Combine(xplane, "Resources", "plugins");
                    var transaction = await PluginUpdateTransaction.StageAsync(
                        archive,
                        pluginsDirectory,
                        progress == null ? null : new InlineProgress<int>(p => progress.Report((xplane, p))),
                        cancellationToken).ConfigureAwait(false);
                    set._transactions.Add((xplane, transaction));
                }
                return set;
            }
            catch
            {
                set.Dispose();
                throw;
            }
        }

        public void CommitAll()
        {
            var committed = new List<PluginUpdateTransaction>();
            try
            {
                // Commits run in folder order. Each one is recorded only after it succeeds, so the
                // catch knows which to undo.
                foreach (var (_, transaction) in _transactions)
                {
                    transaction.Commit();
                    committed.Add(transaction);
                }
            }
            catch
            {
                // The transaction whose Commit threw has already rolled itself back inside Commit,
                // so only the earlier ones are undone here. Later transactions are still Staged;
                // Dispose rolls them back and deletes their staged files.
                foreach (var transaction in committed.AsEnumerable().Reverse())
                    transaction.Rollback();
                throw;
            }
        }

        public void FinishAll()
        {
            // Finish is best-effort per folder and never throws for a locked backup, so every
            // folder gets its chance.
            foreach (var (_, transaction) in _transactions)
                transaction.Finish();
        }

        public void Dispose()
        {
            foreach (var (_, transaction) in _transactions)
                transaction.Dispose();
        }
    }
}
