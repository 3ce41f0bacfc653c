using System.Numerics;

namespace MIROLOR.Sdk.Net.Core.Networking
{
    /// <summary>
    /// Result of a sequence number validation check.
    /// </summary>
    enum ReceiveOutcome
    {
        /// <summary>
        /// The sequence number is before the acceptable window (duplicate or replay).
        /// </summary>
        Before,
        /// <summary>
        /// The sequence number is valid and within the acceptable range.
        /// </summary>
        OK,
        /// <summary>
        /// The sequence number would overflow the current window and has been accepted,
        /// causing the receive window to advance forward.
        /// </summary>
        Overflow,
    }

    /// <summary>
    /// Implements sequence number validation with a sliding window to prevent replay attacks
    /// while allowing some reordering of packets.
    /// </summary>
    /// <remarks>
    /// Uses a 64-bit bitfield to track received sequence numbers in the window.
    /// Window size is configurable and typically small (e.g., 10) to prevent overflow attacks.
    /// When a sequence exceeds the window, the window advances forward, discarding old bits.
    /// </remarks>
    sealed class SequenceTest
    {
        /// <summary>
        /// Bit i marks that _min + 1 + i was already received.
        /// </summary>
        private ulong _bitfield;
        private ulong _min; // minimum valid sequence
        private int _window;

        /// <summary>
        /// Initializes a new sequence tester.
        /// </summary>
        /// <param name="startSequence">Starting sequence number (default 0).</param>
        /// <param name="window">Window size (default 64, valid range 1-64).</param>
        internal SequenceTest(ulong startSequence = 0, int window = 64)
        {
            _bitfield = 0;
            _min = startSequence;
            // For window 100 the value is 64; for 0 or less it is 1.
            _window = Math.Max(1, Math.Min(window, 64));
        }

        /// <summary>
        /// Advances the window forward by discarding completed bits.
        /// Called when max sequence is consumed.
        /// </summary>
        private void AdvanceWindow()
        {
            // Counts the trailing set bits, which stand for sequences just after _min that have
            // already arrived.
            ulong inverted = ~_bitfield;
            int trailingOnes;

            if (inverted == 0)
            {
                trailingOnes = 64 + 1; // all bits set, could shift more than 64
            }
            else
            {
                // For _bitfield 0b0111 there are 3 trailing ones, plus 1 for _min itself, so _min
                // advances by 4.
                trailingOnes = BitOperations.TrailingZeroCount(inverted) + 1;
            }

            // The step is capped at one more than the window size, so one call never moves past the window.
            trailingOnes = Math.Min(trailingOnes, _window + 1);
            _min += (ulong)trailingOnes;
            _bitfield = trailingOnes >= 64 ? 0 : _bitfield >> trailingOnes;
        }

        /// <summary>
        /// Validates and records a received sequence number.
        /// </summary>
        /// <param name="newSequence">The sequence number to test.</param>
        /// <returns>
        /// <see cref="ReceiveOutcome.OK"/> if valid and accepted;
        /// <see cref="ReceiveOutcome.Before"/> if it's a duplicate or out of acceptable range;
        /// <see cref="ReceiveOutcome.Overflow"/> if it would exceed the window and has been accepted with window advancement.
        /// </returns>
        internal ReceiveOutcome Received(ulong newSequence)
        {
            if (newSequence < _min)
            {
                return ReceiveOutcome.Before;
            }

            // Receiving exactly _min moves the window past it and past any run of already-received
            // sequences after it.
            if (newSequence == _min)
            {
                AdvanceWindow();
                return ReceiveOutcome.OK;
            }

            // newSequence > _min, could set a bit in the current window OR overflow
            if (newSequence <= _min + (ulong)_window)
            {
                // Within window: use bit at offset (newSequence - _min - 1)
                ulong bitOffset = newSequence - _min - 1;
                ulong mask = 1UL << (int)bitOffset;

                if ((_bitfield & mask) == mask)
                {
                    return ReceiveOutcome.Before; // replay or duplicate
                }

                _bitfield |= mask;
                return ReceiveOutcome.OK;
            }

            // Would overflow, set nested bits and advance the window to make room
            ulong saveMin = _min;

            // Slides the window until newSequence fits, but moves at most one window width from
            // the starting point.
            while (_min < saveMin + (ulong)_window)
            {
                AdvanceWindow();
                if (_min + (ulong)_window > newSequence)
                {
                    break;
                }
            }

            // When the window has moved a full width, all history is dropped and the next expected
            // sequence is newSequence + 1.
            if (_min >= saveMin + (ulong)_window)
            {
                // We cleared the window completely, restart from this sequence
                _min = newSequence + 1;
                _bitfield = 0;
                return ReceiveOutcome.Overflow;
            }

            // Window now has space for newSequence, set the bit
            ulong finalBitOffset = newSequence - _min - 1;
            ulong finalMask = 1UL << (int)finalBitOffset;
            _bitfield |= finalMask;

            return ReceiveOutcome.Overflow;
        }

        internal void Reset()
        {
            // Returns to 0, not to the constructor's start sequence; the window size is kept.
            _min = 0;
            _bitfield = 0;
        }
    }
}
