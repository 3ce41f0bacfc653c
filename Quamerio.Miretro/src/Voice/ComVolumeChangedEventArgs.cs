using System;

namespace Quamerio.Miretro.Voice
{
    /// <summary>
    /// Event data for a change of a COM radio's volume.
    /// </summary>
    public class ComVolumeChangedEventArgs : EventArgs
    {
        public int ComNumber { get; init; }

        /// <summary>
        /// A percentage as given by the sender; no range is enforced here.
        /// </summary>
        public int VolumePercent { get; init; }
    }
}
