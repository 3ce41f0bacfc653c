using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using System;
using System.Threading.Tasks;

namespace mireTro.Installer.Io;

/// <summary>
/// The outcome of asking the user to pick an X-Plane folder.
/// </summary>
public readonly record struct XplaneFolderPickResult(
    XplaneFolderPickStatus Status,
    string Path = "");

/// <summary>
/// Opens the native folder picker for choosing the X-Plane installation folder and
/// validates the selection.
/// </summary>
public static class XplaneFolderPicker
{
    /// <summary>
    /// Message shown when the chosen folder isn't an X-Plane installation.
    /// </summary>
    public static string InvalidSelectionMessage
        => "The selected folder doesn't look like an X-Plane installation.\n\n"
         + "Choose the main X-Plane folder, the one that contains the Resources folder and the X-Plane program ("
         + "X-Plane.exe" + "). Only X-Plane 11 or newer is supported.";

    /// <summary>
    /// Shows the "Select X-Plane Folder" picker and resolves the selection.
    /// </summary>
    public static async Task<XplaneFolderPickResult> PickAsync()
    {
        // With no desktop lifetime or no main window there is nothing to parent the picker to, so
        // the caller gets Unavailable.
        if (Application.Current?.ApplicationLifetime
                is not IClassicDesktopStyleApplicationLifetime { MainWindow: { } window })
        {
            return new XplaneFolderPickResult(XplaneFolderPickStatus.Unavailable);
        }

        var topLevel = TopLevel.GetTopLevel(window);
        if (topLevel is null)
        {
            return new XplaneFolderPickResult(XplaneFolderPickStatus.Unavailable);
        }

        // With AllowMultiple false, at most one folder comes back, and an empty list means the
        // dialog was dismissed.
        var folders = await topLevel.StorageProvider.OpenFolderPickerAsync(
            new FolderPickerOpenOptions { AllowMultiple = false, Title = "Select X-Plane Folder" });
        if (folders.Count == 0)
        {
            return new XplaneFolderPickResult(XplaneFolderPickStatus.Cancelled); // user cancelled
        }

        // TryGetLocalPath returns null for storage items without a file-system path, which cannot
        // be checked on disk.
        var path = folders[0].TryGetLocalPath();
        if (path is null) // picker gave us a non-local folder
        {
            return new XplaneFolderPickResult(XplaneFolderPickStatus.Unavailable);
        }

        // The selection goes through the locator, which may return a parent folder, so the
        // returned Path can differ from what the user picked.
        return XplaneInstallationLocator.TryResolveXPlaneInstall(path, out var resolved)
            ? new XplaneFolderPickResult(XplaneFolderPickStatus.Selected, resolved)
            : new XplaneFolderPickResult(XplaneFolderPickStatus.NotXplane);
    }
}
