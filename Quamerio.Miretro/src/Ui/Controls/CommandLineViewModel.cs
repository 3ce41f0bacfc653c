namespace Quamerio.Miretro.Ui.Controls;

/// <summary>
/// The lines entered on one command line, newest last, walked with Up and Down.
/// </summary>
public class CommandLineViewModel
{
    private readonly List<string> _history = [];
    private int _position;

    public void Add(string line)
    {
        if (!string.IsNullOrWhiteSpace(line) && (_history.Count == 0 || _history[^1] != line))
            _history.Add(line);
        _position = _history.Count;
    }

    /// <summary>
    /// The line before the current one, or null at the oldest.
    /// </summary>
    public string? Previous()
    {
        if (_position == 0)
            return null;
        return _history[--_position];
    }

    /// <summary>
    /// The line after the current one; past the newest, an empty line.
    /// </summary>
    public string? Next()
    {
        if (_position >= _history.Count)
            return null;
        _position++;
        return _position == _history.Count ? string.Empty : _history[_position];
    }
}
