using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Shared.MessageBox;
using mireTro.Installer.Io;

namespace mireTro.Installer.ViewModels.Installer.Steps;

public partial class StepThree_DestinationViewModel : ObservableObject, IStepViewModel
{
    private readonly WizardStateService _stateService;
    private readonly MessageBoxOverlayViewModel _messageBoxOverlay;

    public StepThree_DestinationViewModel(WizardStateService stateService, MessageBoxOverlayViewModel messageBoxOverlay)
    {
        _stateService = stateService;
        _messageBoxOverlay = messageBoxOverlay;
        // The default is the app data folder App resolved at start.
        _installPath = string.IsNullOrEmpty(PathProvider.AppDataPath)
            ? PathProvider.GetDefaultAppDataPath()
            : PathProvider.AppDataPath;
        // The shortcut choices start from what the shared state already holds, while the path
        // always starts from the app data folder.
        _createDesktopShortcut = stateService.CreateDesktopShortcut;
        _createStartMenuShortcut = stateService.CreateStartMenuShortcut;
        CompleteCommand = new RelayCommand(Complete);
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsValid))]
    private string _installPath;

    [ObservableProperty]
    private bool _createDesktopShortcut;

    [ObservableProperty]
    private bool _createStartMenuShortcut;

    /// <summary>
    /// Shortcuts are made only on Windows.
    /// </summary>
    public bool ShowShortcutOptions => OperatingSystem.IsWindows();

    /// <summary>
    /// Checked on the trimmed text, the same text Complete stores. On Windows "  C:\Games  "
    /// passes, while "Games" or "C:Games" fail because they depend on the current directory or
    /// drive.
    /// </summary>
    public bool IsValid => !string.IsNullOrWhiteSpace(InstallPath) && Path.IsPathFullyQualified(InstallPath.Trim());

    public System.Windows.Input.ICommand CompleteCommand { get; }

    [RelayCommand]
    private async Task Browse()
    {
        // Without a desktop lifetime and a main window there is nothing to host the picker, so the
        // command does nothing.
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime { MainWindow: { } window }
            || TopLevel.GetTopLevel(window) is not { } topLevel)
            return;

        var folders = await topLevel.StorageProvider.OpenFolderPickerAsync(
            new FolderPickerOpenOptions { AllowMultiple = false, Title = "Select Install Folder" });
        if (folders.Count == 0)
            return;

        var path = folders[0].TryGetLocalPath();
        if (path is null)
        {
            _messageBoxOverlay.Button = MessageBoxButton.Ok;
            await _messageBoxOverlay.ShowAsync("Please choose a folder on this computer.", "INSTALL LOCATION");
            return;
        }

        InstallPath = path;
    }

    private void Complete()
    {
        // GetFullPath also normalizes the path, so "C:\a\..\b" is stored as "C:\b".
        _stateService.MiretroInstallFolder = Path.GetFullPath(InstallPath.Trim());
        _stateService.CreateDesktopShortcut = CreateDesktopShortcut;
        _stateService.CreateStartMenuShortcut = CreateStartMenuShortcut;
    }
}
