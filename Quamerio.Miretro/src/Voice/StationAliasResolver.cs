using System;
using System.Collections.Generic;
using System.Linq;
using MIROLOR.Sdk.Net.Domain.Api;
using Quamerio.Miretro.Ui.Formatting;

namespace Quamerio.Miretro.Voice
{
    /// <summary>
    /// Pure station-to-controller resolution. Given a tuned frequency, finds the controller
    /// (network position) whose frequency is an alias of a station frequency.
    /// </summary>
    public static class StationAliasResolver
    {
        /// <summary>
        /// Resolves the station/controller pair for a tuned frequency. Returns null when this
        /// frequency is not an alias for any controller position.
        /// </summary>
        public static AliasMatch? Resolve(
            uint tunedFrequencyHz,
            IEnumerable<KeyValuePair<string, int>> controllers,
            IReadOnlyList<Station> aliases)
        {
            // Zero means no tuned frequency, and with no aliases nothing can match, so controllers
            // are not enumerated.
            if (tunedFrequencyHz == 0 || aliases.Count == 0)
            {
                return null;
            }

            uint tunedVhfHz = NormalizeVhfHz(tunedFrequencyHz);

            AliasMatch? primaryMatch = null;
            foreach (var (controllerCallsign, rawOnlineFrequency) in controllers)
            {
                if (rawOnlineFrequency == 99998)
                {
                    continue; // unknown frequency — cannot match an alias
                }

                // The online value is an offset in kHz: 22800 becomes (22800 + 100000) × 1000 =
                // 122,800,000 Hz.
                var onlineFrequencyLong = ((long)rawOnlineFrequency + 100000L) * 1000L;
                // Results at or below zero or beyond uint range cannot be a tuned frequency.
                if (onlineFrequencyLong <= 0 || onlineFrequencyLong > uint.MaxValue)
                {
                    continue;
                }

                var onlineFrequencyHz = (uint)onlineFrequencyLong;
                if (NormalizeVhfHz(onlineFrequencyHz) != tunedVhfHz)
                {
                    continue; // this controller is not a match for the tuned frequency
                }

                foreach (var alias in aliases)
                {
                    if (alias.Frequency is not > 0 || alias.FrequencyAlias is not > 0)
                    {
                        continue;
                    }

                    var stationFrequency = alias.Frequency!.Value;
                    var aliasFrequency = alias.FrequencyAlias!.Value;
                    // An entry whose alias equals its own frequency is not an alias.
                    if (stationFrequency == aliasFrequency)
                    {
                        continue;
                    }

                    if (NormalizeVhfHz(aliasFrequency) != tunedVhfHz)
                    {
                        continue;
                    }

                    // Prefer the exact callsign match; keep a loose (underscore) match as fallback.
                    if (string.Equals(controllerCallsign, alias.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // An exact callsign match ends both loops at once.
                        return new AliasMatch(controllerCallsign, alias.Name!, stationFrequency);
                    }

                    // Only the first loose match is kept, so the order of controllers, then
                    // aliases, decides it.
                    if (primaryMatch == null && CallsignsMatch(controllerCallsign, alias.Name))
                    {
                        primaryMatch = new AliasMatch(controllerCallsign, alias.Name!, stationFrequency);
                    }
                }
            }

            return primaryMatch;
        }

        /// <summary>
        /// Facility+position matching: compares the first and last underscore-separated parts.
        /// </summary>
        public static bool CallsignsMatch(string? callsign, string? stationName)
        {
            if (string.IsNullOrWhiteSpace(callsign) || string.IsNullOrWhiteSpace(stationName))
            {
                return false;
            }

            var callsignParts = callsign.Trim().Split('_', StringSplitOptions.None);
            var stationParts = stationName.Trim().Split('_', StringSplitOptions.None);
            // If either name has no underscore, the whole trimmed names must match.
            if (callsignParts.Length == 1 || stationParts.Length == 1)
            {
                return string.Equals(callsign.Trim(), stationName.Trim(), StringComparison.OrdinalIgnoreCase);
            }

            // ABC_N_TWR matches ABC_TWR because middle parts are ignored. Empty parts are kept, so
            // ABC_ does not match ABC_TWR.
            return string.Equals(callsignParts[0], stationParts[0], StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(callsignParts.Last(), stationParts.Last(), StringComparison.OrdinalIgnoreCase);
        }

        private static uint NormalizeVhfHz(uint frequencyHz)
        {
            // Only whole-kHz values within 118–137 MHz go through the formatter; others are
            // compared unchanged.
            if (frequencyHz is < 118_000_000 or > 137_000_000 || frequencyHz % 1000 != 0)
            {
                return frequencyHz;
            }

            return (uint)FrequencyFormatter.Normalize((int)frequencyHz);
        }

        /// <summary>
        /// The result of resolving an alias: the controller position and the station frequency it
        /// maps to.
        /// </summary>
        public sealed record AliasMatch(string ControllerCallsign, string StationName, uint StationFrequencyHz);
    }
}
