/*
 * Declares shared installer contracts: a config interface with load and save, enumerations for
 * platforms, X-Plane folder-pick outcomes and wizard step states, and a skip flag for steps.
 */
namespace mireTro.Installer.Config
{
	public interface IMiretroConfig
	{
		string Name { get; set; }
		string UserId { get; set; }
		string PasswordDecrypted { get; set; }

		void LoadConfig();
		void SaveConfig();
	}
}

namespace mireTro.Installer.Io
{
	public enum LegacyDesktopClientPlatform
	{
		Windows,
		MacOS,
		Linux
	}

	public enum XplaneFolderPickStatus
	{
		Cancelled,
		Unavailable,
		NotXplane,
		Selected
	}
}

namespace mireTro.Installer.Ui.Controls
{
	public enum WizardStepState
	{
		Inactive,
		Active,
		Completed
	}
}

namespace mireTro.Installer.ViewModels
{
	public interface ISkippableStep
	{
		bool ShouldSkip { get; }
	}
}
