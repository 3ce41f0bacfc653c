/*
 * Splits on spaces, dropping empty pieces so repeated spaces collapse; SplitCommand takes the
 * first token as the command and the rest as arguments.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quamerio.Miretro.Utils;

public static class StringExtensions
{
    public static string[] Tokenize(this string s) {
        return s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    }

    public static (string command, List<string> args) SplitCommand(this string s) {
        var tokens = s.Tokenize();
        // Empty or all-space input gives an empty command and no arguments.
        if (tokens.Length == 0) {
            return ("", new());
        }
        var cmd = tokens[0];
        var args = tokens.Skip(1).ToList();
        return (cmd, args);
    }
}
