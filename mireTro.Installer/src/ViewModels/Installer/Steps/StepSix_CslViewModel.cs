/*
 * Drives one installer wizard step that signs in with the stored credentials, asks a service for a
 * package download address, downloads the archive to a temp cache folder, extracts it there, then
 * copies the extracted tree into every instance folder in _stateService.XplaneInstances and
 * registers it in each folder's plugin config.json. OnDownloadModelSet runs these stages strictly
 * in order and maps them onto one 0–100 progress bar: download 0–60, extraction 60–85, copying
 * 85–95, then 100 on success. _cts is the only state shared with OnCancelDownload, which cancels
 * the running chain after the user confirms. Cancellation resets the progress, and any other
 * exception is logged and shown in the message box overlay.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;
using Quamerio.Miretro.Shared.MessageBox;
using mireTro.Installer.Io;
using mireTro.Installer.Models;
using mireTro.Installer.Registry;

namespace mireTro.Installer.ViewModels.Installer.Steps
{
    public partial class StepSix_CslViewModel : ObservableObject, IStepViewModel, ISkippableStep
    {
        private readonly WizardStateService _stateService;
        private readonly MessageBoxOverlayViewModel _messageBoxOverlay;
        private readonly Downloader _downloader;
        private readonly HttpClient _apiClient;
        /// <summary>
        /// Non-null only while OnDownloadModelSet runs; its finally block disposes and clears it,
        /// so a cancel with no download running does nothing.
        /// </summary>
        private CancellationTokenSource? _cts;

        /// <summary>
        /// Lets the user pass this step without downloading; it also disables the download command,
        /// since IsValid is already true.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsValid))]
        [NotifyPropertyChangedFor(nameof(IsDownloadButtonVisible))]
        [NotifyPropertyChangedFor(nameof(IsDownloadButtonEnabled))]
        [NotifyCanExecuteChangedFor(nameof(DownloadModelSet))]
        private bool advancedUserOverride;

        /// <summary>
        /// Set only after every instance has been copied and configured; once true, the download
        /// command stays disabled and the button hidden.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsValid))]
        [NotifyPropertyChangedFor(nameof(IsDownloadButtonVisible))]
        [NotifyPropertyChangedFor(nameof(IsDownloadButtonEnabled))]
        [NotifyCanExecuteChangedFor(nameof(DownloadModelSet))]
        private bool downloadComplete;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsDownloadButtonVisible))]
        [NotifyPropertyChangedFor(nameof(IsDownloadButtonEnabled))]
        [NotifyCanExecuteChangedFor(nameof(DownloadModelSet))]
        [NotifyCanExecuteChangedFor(nameof(CancelDownloadCommand))]
        private bool isDownloading;

        /// <summary>
        /// Overall percentage from 0 to 100, built from the weighted stages in OnDownloadModelSet.
        /// </summary>
        [ObservableProperty]
        private double progress;

        [ObservableProperty]
        private string progressText;

        /// <summary>
        /// Set from --services-url: the sign-in and model-set requests go to this scheme and host
        /// instead, keeping their paths. Unset, the addresses below are used as written.
        /// </summary>
        public static string? ServicesUrl { get; set; }

        /// <summary>
        /// Keeps only the path and query of the given address and prefixes the override base,
        /// trimmed of one trailing slash. For example, a base B plus the path /api/fsd-jwt gives B
        /// + "/api/fsd-jwt".
        /// </summary>
        private static string At(string url)
            => string.IsNullOrWhiteSpace(ServicesUrl) ? url : ServicesUrl.TrimEnd('/') + new Uri(url).PathAndQuery;

        public StepSix_CslViewModel(WizardStateService stateService, MessageBoxOverlayViewModel messageBoxOverlay)
        {
            progressText = "";
            _stateService = stateService;
            _messageBoxOverlay = messageBoxOverlay;
            _downloader = new Downloader();
            // This 30-second timeout covers only the sign-in and model-set requests; the archive
            // download goes through _downloader.
            _apiClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

            // Download can start only when idle, not yet complete and not overridden; the
            // generated property setters raise CanExecuteChanged for these flags.
            DownloadModelSet = new AsyncRelayCommand(OnDownloadModelSet, () => !IsDownloading && !DownloadComplete && !AdvancedUserOverride);
            CancelDownloadCommand = new AsyncRelayCommand(OnCancelDownload, () => IsDownloading);
        }

        public bool IsValid => AdvancedUserOverride || DownloadComplete;

        public bool IsDownloadButtonVisible => !IsDownloading && !DownloadComplete;
        public bool IsDownloadButtonEnabled => !AdvancedUserOverride;

        /// <summary>
        /// With no instance folders there is nowhere to install, so the wizard can skip this step.
        /// </summary>
        public bool ShouldSkip => _stateService.XplaneInstances.Count == 0;

        public ICommand? CompleteCommand => null;

        public IAsyncRelayCommand DownloadModelSet { get; }

        public IAsyncRelayCommand CancelDownloadCommand { get; }

        private async Task OnDownloadModelSet()
        {
            // A new source for each run, so a cancel from an earlier run cannot affect this one.
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;

            try
            {
                IsDownloading = true;
                Progress = 0;
                ProgressText = "Authenticating...";

                var token = await AuthenticateAsync(ct);

                ProgressText = "Requesting CSL package...";
                var downloadUrl = await GetModelSetDownloadUrlAsync(token, ct);

                // The archive and its extracted files share this cache folder. That folder is
                // later copied as a whole into each instance.
                var extractCachePath = Path.Combine(Path.GetTempPath(), "mireTro", "CSL");

                var archivePath = Path.Combine(extractCachePath, "CSL_Package.zip");
                Directory.CreateDirectory(extractCachePath);
                // Clears any archive left from an earlier run before downloading to the same path.
                TryDeleteFile(archivePath);

                var downloadProgress = new Progress<int>(p =>
                {
                    ProgressText = $"Downloading CSL package ({p}%)...";
                    // Maps download percent onto the first 60 points, e.g. 50% downloaded shows
                    // 30.
                    Progress = p * 0.6;
                });
                await _downloader.BeginDownloadAsync(downloadUrl, archivePath, downloadProgress, ct);

                // Covers a download call that returns normally after cancellation instead of
                // throwing.
                if (ct.IsCancellationRequested) throw new OperationCanceledException(ct);

                var extractionProgress = new Progress<(int Extracted, int Total)>(p =>
                {
                    ProgressText = $"Extracting CSL package: {p.Extracted}/{p.Total} files";
                    // Extraction fills points 60–85. For example, 5 of 20 files gives 60 + 25 ×
                    // 0.25 = 66.25.
                    Progress = 60.0 + (p.Extracted * 100.0 / p.Total) * 0.25;
                });
                await ExtractArchiveAsync(archivePath, extractCachePath, extractionProgress, ct);

                // The archive sits inside the folder that CopyDirectoryAsync copies, so it is
                // removed first to keep it out of the instance folders.
                TryDeleteFile(archivePath);

                // Last check before any instance folder is touched.
                if (ct.IsCancellationRequested) throw new OperationCanceledException(ct);

                var instances = _stateService.XplaneInstances;
                for (int i = 0; i < instances.Count; i++)
                {
                    // A for-loop variable is shared across iterations, and Progress<T> may run
                    // this handler after i has moved on, so the index is copied per iteration.
                    var instanceIndex = i;
                    var cslProgressReporter = new Progress<(int Copied, int Total)>(p =>
                    {
                        ProgressText = $"Copying to X-Plane ({instanceIndex + 1}/{instances.Count}): {p.Copied}/{p.Total} files";
                        // Each instance gets an equal slice of points 85–95. With 2 instances, 3
                        // of 4 files copied into the second gives 85 + (0.75 + 1) × 5 = 93.75.
                        Progress = 85.0 + ((double)p.Copied / p.Total + instanceIndex) * (10.0 / instances.Count);
                    });

                    var xplanePath = instances[instanceIndex];
                    var cslPath = Path.Combine(xplanePath, "Resources", "plugins", "mireTro", "Resources", "CSL");
                    await CopyDirectoryAsync(extractCachePath, cslPath, cslProgressReporter, ct);

                    // Runs only after that instance's copy finished. A cancel between files leaves
                    // the files already copied in place without a config entry.
                    UpdatePluginConfig(xplanePath);

                    Log.Information("CSL package installed successfully to {Path}", xplanePath);
                }

                Progress = 100;
                ProgressText = "CSL package installed successfully!";
                DownloadComplete = true;
                IsDownloading = false;
            }
            catch (OperationCanceledException)
            {
                // Cancellation leaves DownloadComplete false, so the download button shows again
                // for a retry.
                Progress = 0;
                ProgressText = "";
                IsDownloading = false;
            }
            catch (Exception ex)
            {
                // IsDownloading is cleared before the dialog is awaited so the buttons update
                // while the message is shown.
                Log.Error(ex, "CSL package download failed");
                Progress = 0;
                ProgressText = "";
                IsDownloading = false;
                _messageBoxOverlay.Button = MessageBoxButton.Ok;
                await _messageBoxOverlay.ShowAsync(
                    "The CSL package could not be installed: " + ex.Message,
                    "DOWNLOAD FAILED");
            }
            finally
            {
                // Runs on every exit path, so _cts never outlives the run that created it.
                _cts?.Dispose();
                _cts = null;
            }
        }

        private async Task OnCancelDownload()
        {
            _messageBoxOverlay.Button = MessageBoxButton.YesNo;
            var result = await _messageBoxOverlay.ShowAsync(
                "Are you sure you want to cancel the CSL package download?",
                "CANCEL DOWNLOAD");
            if (result == MessageBoxResult.Yes)
            {
                // The download may have ended while the dialog was open; _cts is then null and
                // this does nothing.
                _cts?.Cancel();
            }
        }

        /// <summary>
        /// Posts the stored credentials as JSON and returns the token from the reply. A body that
        /// is not valid JSON makes Deserialize throw, which reaches the general catch in
        /// OnDownloadModelSet.
        /// </summary>
        private async Task<string> AuthenticateAsync(CancellationToken ct)
        {
            var request = new FsdAuthRequest(_stateService.QuamerioCid, _stateService.QuamerioPassword);
            var json = JsonSerializer.Serialize(request, SourceGenerationContext.NewDefault.FsdAuthRequest);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await _apiClient.PostAsync(At("https://auth.quamerio.net/api/fsd-jwt"), content, ct);

            var responseBody = await response.Content.ReadAsStringAsync(ct);
            var authResult = JsonSerializer.Deserialize(responseBody, SourceGenerationContext.NewDefault.FsdAuthResponse);
            // A reply reporting Success false is reported with the server's own message, even when
            // the status code is also an error.
            if (authResult is { Success: false })
                throw new ApplicationException("Authentication failed: " + (authResult.ErrorMsg ?? "Unknown error"));

            if (!response.IsSuccessStatusCode)
                throw new ApplicationException($"Authentication failed ({(int)response.StatusCode} {response.StatusCode}).");

            // Reached only with a success status and a body that did not report failure; an empty
            // or missing token still counts as failure.
            if (string.IsNullOrWhiteSpace(authResult?.Token))
                throw new ApplicationException("Authentication failed: no token returned.");

            return authResult.Token;
        }

        private async Task<string> GetModelSetDownloadUrlAsync(string token, CancellationToken ct)
        {
            var request = new ModelSetRequest(token);
            var json = JsonSerializer.Serialize(request, SourceGenerationContext.NewDefault.ModelSetRequest);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");

            // Same checks and order as AuthenticateAsync: server-reported failure first, then
            // status code, then a missing address.
            var response = await _apiClient.PostAsync(At("https://downloads.example/api/v3/DownloadModelSet"), content, ct);

            var responseBody = await response.Content.ReadAsStringAsync(ct);
            var result = JsonSerializer.Deserialize(responseBody, SourceGenerationContext.NewDefault.ModelSetResponse);
            if (result is { Success: false })
                throw new ApplicationException("Model set request failed: " + (result.ErrorMsg ?? "Unknown error"));

            if (!response.IsSuccessStatusCode)
                throw new ApplicationException($"Model set request failed ({(int)response.StatusCode} {response.StatusCode}).");

            if (string.IsNullOrWhiteSpace(result?.DownloadUrl))
                throw new ApplicationException("Server did not return a CSL package download URL.");

            return result.DownloadUrl;
        }

        private static async Task CopyDirectoryAsync(
            string sourceDir,
            string destinationDir,
            IProgress<(int Copied, int Total)>? progress,
            CancellationToken ct)
        {
            // Lists the whole tree up front so progress has a fixed total; files added afterwards
            // are not copied.
            var files = Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories);
            int total = files.Length;
            int copied = 0;

            foreach (var sf in files)
            {
                // Cancellation is checked before each file and inside CopyToAsync, so a cancel can
                // stop mid-file.
                ct.ThrowIfCancellationRequested();
                var relativePath = Path.GetRelativePath(sourceDir, sf);
                var tf = Path.Combine(destinationDir, relativePath);
                Directory.CreateDirectory(Path.GetDirectoryName(tf)!);
                await using var source = new FileStream(
                    sf,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    bufferSize: 262144,
                    useAsync: true);
                // FileMode.Create overwrites a file already at the target, so reinstalling
                // replaces files in place.
                await using var dest = new FileStream(
                    tf,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    bufferSize: 262144,
                    useAsync: true);
                await source.CopyToAsync(dest, 262144, ct);
                // Reports after each file, so the first report is (1, total) and the last is
                // (total, total).
                progress?.Report((++copied, total));
            }
        }

        private static async Task ExtractArchiveAsync(
            string archivePath,
            string destinationDir,
            IProgress<(int Extracted, int Total)>? progress,
            CancellationToken ct)
        {
            // First, count total files for progress calculation
            int total;
            // A separate pass over the archive only to count file entries, since the forward-only
            // reader below cannot give a total in advance.
            using (var countArchive = ArchiveFactory.Open(archivePath))
            {
                total = countArchive.Entries.Count(e => !e.IsDirectory);
            }

            var fullDest = Path.GetFullPath(destinationDir);
            // Exact prefix with separator. Filtering on StartsWith(fullDest) alone would let a sibling
            // path like "/…/CSL_evil" slip past a destination of "/…/CSL".
            var destPrefix = fullDest + Path.DirectorySeparatorChar;
            int extracted = 0;

            var readerOptions = new ReaderOptions { BufferSize = 256 * 1024 };
            var extractOptions = new ExtractionOptions { Overwrite = true, ExtractFullPath = true };

            // Reads entries in archive order; directory entries are skipped and not counted,
            // matching the count above.
            using var reader = ReaderFactory.Open(archivePath, readerOptions);
            while (await reader.MoveToNextEntryAsync(ct))
            {
                if (reader.Entry.IsDirectory)
                    continue;

                // The guard and the folder creation run only for entries that have a key.
                if (reader.Entry.Key != null)
                {
                    var combined = Path.GetFullPath(Path.Combine(fullDest, reader.Entry.Key));

                    // Zip-slip guard: reject any entry whose resolved destination escapes the target
                    // directory BEFORE writing, so a crafted archive (e.g. ../../foo.txt) cannot land
                    // files outside fullDest.
                    if (!combined.StartsWith(destPrefix, StringComparison.Ordinal))
                        throw new InvalidOperationException($"Archive entry '{reader.Entry.Key}' would extract outside the destination directory.");

                    var entryDir = Path.GetDirectoryName(combined)!;
                    Directory.CreateDirectory(entryDir);
                }

                try
                {
                    // With ExtractFullPath set, the entry is written under fullDest at its own
                    // relative path, which the check above already resolved.
                    await reader.WriteEntryToDirectoryAsync(fullDest, extractOptions, ct);
                }
                catch (Exception) when (ct.IsCancellationRequested)
                {
                    // Turns any write failure seen during cancellation into
                    // OperationCanceledException, so the caller resets quietly instead of showing
                    // an error dialog.
                    throw new OperationCanceledException(ct);
                }

                extracted++;
                progress?.Report((extracted, total));
            }
        }

        /// <summary>
        /// Reads or creates the plugin's config.json and makes sure the package entry is the first
        /// item in CslPackages, enabled.
        /// </summary>
        private static void UpdatePluginConfig(string xplanePath)
        {
            var configPath = Path.Combine(xplanePath, "Resources", "plugins", "mireTro",
                "Resources", "config.json");

            XplanePluginConfig config;
            if (File.Exists(configPath))
            {
                try
                {
                    // A file that deserializes to null is treated like a missing one.
                    config = JsonSerializer.Deserialize(
                        File.ReadAllText(configPath),
                        SourceGenerationContext.NewDefault.XplanePluginConfig)
                        ?? new XplanePluginConfig();
                }
                catch (Exception ex)
                {
                    // The unreadable file is replaced by a fresh config, so entries it held are
                    // not carried over.
                    Log.Warning(ex, "Could not parse existing plugin config at {Path}; creating new one", configPath);
                    config = new XplanePluginConfig();
                }
            }
            else
            {
                var configDir = Path.GetDirectoryName(configPath)!;
                Directory.CreateDirectory(configDir);
                config = new XplanePluginConfig();
            }

            // Removing matches first, ignoring case, keeps repeated installs from adding
            // duplicates.
            config.CslPackages.RemoveAll(p =>
                string.Equals(p.Path, "Resources/plugins/mireTro/Resources/CSL/Bluebell", StringComparison.OrdinalIgnoreCase));
            // Inserted at index 0 so this package comes before any other listed package.
            config.CslPackages.Insert(0, new CslPackageEntry
            {
                Enabled = true,
                Path = "Resources/plugins/mireTro/Resources/CSL/Bluebell"
            });

            // Overwrites the whole file with the merged config.
            File.WriteAllText(configPath, JsonSerializer.Serialize(config, SourceGenerationContext.NewDefault.XplanePluginConfig));
        }

        /// <summary>
        /// Cleanup only: an empty path or a failed delete is ignored and never stops the install.
        /// </summary>
        private static void TryDeleteFile(string? path)
        {
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch { /* best-effort cleanup */ }
        }
    }
}
