using System.ComponentModel;

namespace Quamerio.Miretro.Ui.Settings;

/// <summary>
/// Tells whether a settings page differs from what was last applied: the first value tracked
/// under a key is its original, and a key counts as changed while its value differs from it.
/// </summary>
public class ChangeTracker : INotifyPropertyChanged
{
    private readonly Dictionary<string, object?> _originals = new();
    private readonly Dictionary<string, object?> _current = new();
    private bool _hasUnsavedChanges;

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool HasUnsavedChanges
    {
        get => _hasUnsavedChanges;
        private set
        {
            if (_hasUnsavedChanges == value)
                return;
            _hasUnsavedChanges = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasUnsavedChanges)));
        }
    }

    public void TrackChange(string key, object? value)
    {
        _originals.TryAdd(key, value);
        _current[key] = value;
        Update();
    }

    /// <summary>
    /// The current values become the originals.
    /// </summary>
    public void ApplyChangesIfNeeded()
    {
        if (!HasUnsavedChanges)
            return;
        foreach (var (key, value) in _current)
            _originals[key] = value;
        Update();
    }

    /// <summary>
    /// Forgets every value; the next tracked values are the originals.
    /// </summary>
    public void ResetChanges()
    {
        _originals.Clear();
        _current.Clear();
        Update();
    }

    private void Update() =>
        HasUnsavedChanges = _current.Any(c => !Equals(_originals[c.Key], c.Value));
}
