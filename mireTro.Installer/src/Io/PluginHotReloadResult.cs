namespace mireTro.Installer.Io;

/// <summary>
///     Outcome of a hot-reload attempt.
/// </summary>
/// <param name="Success">
///     Whether the plugin was reloaded and is running again.
/// </param>
/// <param name="Message">
///     A message presented to the user when the reload failed.
/// </param>
public sealed record PluginHotReloadResult(bool Success, string Message);
