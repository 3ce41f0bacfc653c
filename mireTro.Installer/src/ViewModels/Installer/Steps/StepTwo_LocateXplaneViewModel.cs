using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Shared.MessageBox;
using mireTro.Installer.Io;

namespace mireTro.Installer.ViewModels.Installer.Steps;

public partial class XplaneInstallation : ObservableObject
{
    /// <summary>
    /// One row in the X-Plane list. The path is fixed; only the selection can change.
    /// </summary>
    public XplaneInstallation(string path) => Path = path;

    public string Path { get; }

    public string DisplayName => Path;

    [ObservableProperty]
    private bool _isSelected = true;
}

public partial class StepTwo_LocateXplaneViewModel : ObservableObject, IStepViewModel
{
    private readonly WizardStateService _stateService;
    private readonly MessageBoxOverlayViewModel _messageBoxOverlay;

    public StepTwo_LocateXplaneViewModel(WizardStateService stateService, MessageBoxOverlayViewModel messageBoxOverlay)
    {
        _stateService = stateService;
        _messageBoxOverlay = messageBoxOverlay;
        // Subscribed before the first Add so the initial rows also raise IsValid. Collection
        // events cover adds and removes only; ticking a row is seen through the handler Add
        // attaches.
        Installations.CollectionChanged += (_, _) => OnPropertyChanged(nameof(IsValid));
        // Every detected install starts selected.
        foreach (var path in XplaneInstallationLocator.FindValidXPlaneInstances())
            Add(path);
        CompleteCommand = new RelayCommand(Complete);
    }

    public ObservableCollection<XplaneInstallation> Installations { get; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsValid))]
    private bool _skipPluginInstall;

    /// <summary>
    /// At least one X-Plane folder must be chosen, unless the plugin install is skipped.
    /// </summary>
    public bool IsValid => SkipPluginInstall || Installations.Any(i => i.IsSelected);

    public System.Windows.Input.ICommand CompleteCommand { get; }

    [RelayCommand]
    private async Task Browse()
    {
        var result = await XplaneFolderPicker.PickAsync();
        if (result.Status == XplaneFolderPickStatus.Selected)
        {
            // Case is ignored, so choosing a listed folder again, in any casing, re-ticks that row
            // instead of adding a duplicate.
            var existing = Installations.FirstOrDefault(i =>
                string.Equals(i.Path, result.Path, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                existing.IsSelected = true;
            else
                Add(result.Path);
        }
        else if (result.Status == XplaneFolderPickStatus.NotXplane)
        {
            _messageBoxOverlay.Button = MessageBoxButton.Ok;
            await _messageBoxOverlay.ShowAsync(XplaneFolderPicker.InvalidSelectionMessage, "X-PLANE NOT FOUND");
        }
    }

    /// <summary>
    /// Every row must be added here, or changes to its IsSelected will not refresh IsValid.
    /// </summary>
    private void Add(string path)
    {
        var installation = new XplaneInstallation(path);
        installation.PropertyChanged += OnInstallationChanged;
        Installations.Add(installation);
    }

    private void OnInstallationChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(XplaneInstallation.IsSelected))
            OnPropertyChanged(nameof(IsValid));
    }

    private void Complete()
    {
        _stateService.SkipPluginInstall = SkipPluginInstall;
        // When skipping, an empty list is stored whatever rows are ticked.
        _stateService.XplaneInstances = SkipPluginInstall
            ? []
            : new ObservableCollection<string>(Installations.Where(i => i.IsSelected).Select(i => i.Path));
    }
}
