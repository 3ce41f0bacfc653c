/*
 * Tracks a set of callsigns that treats case as irrelevant, so "ab1c" and "AB1C" count as one
 * entry. Each member ignores null, empty or whitespace callsigns and takes one shared lock around
 * the set.
 */
using System;
using System.Collections.Generic;

namespace Quamerio.Miretro.Ui.MessagesArea;

/// <summary>
/// Default registry used to track which chat sessions are currently active.
/// </summary>
public class ChatSessionRegistry : IChatSessionRegistry
{
    private readonly HashSet<string> _activeSessions = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Guards every read and write of the HashSet, which has no locking of its own.
    /// </summary>
    private readonly object _syncRoot = new();

    public bool Contains(string callsign)
    {
        if (string.IsNullOrWhiteSpace(callsign))
        {
            return false;
        }

        lock (_syncRoot)
        {
            return _activeSessions.Contains(callsign);
        }
    }

    public void Add(string callsign)
    {
        if (string.IsNullOrWhiteSpace(callsign))
        {
            return;
        }

        lock (_syncRoot)
        {
            // Adding a callsign that is already present leaves the set unchanged.
            _activeSessions.Add(callsign);
        }
    }

    public void Remove(string callsign)
    {
        if (string.IsNullOrWhiteSpace(callsign))
        {
            return;
        }

        lock (_syncRoot)
        {
            // Removing an absent callsign does nothing.
            _activeSessions.Remove(callsign);
        }
    }
}
