using MIROLOR.Sdk.Net.Core.Audio.Abstractions;
using MIROLOR.Sdk.Net.Domain.Audio;
using System.Collections.Generic;

namespace MIROLOR.Sdk.Net.Core.Audio.Sources;

/// <summary>
/// Sample source that supports multiple simultaneous playback of sound effects.
/// Each playback instance maintains its own position in the sample data.
/// </summary>
internal class SoundEffectPlaybackSource : ISampleSource
{
    private readonly List<PlaybackInstance> _activeInstances = [];
    private readonly object _lock = new();

    public SoundEffectPlaybackSource()
    {
    }

    /// <inheritdoc />
    public SourceStatus GetAudioFrame(Span<float> bufferOut)
    {
        // Cleared first so the early return for no instances yields silence and instances can be
        // summed in place.
        bufferOut.Clear(); // this is required for mixing sources together

        lock (_lock)
        {
            if (_activeInstances.Count == 0)
            {
                return SourceStatus.Ok;
            }

            // Stack allocation sized to the output frame; very large buffers risk stack overflow.
            Span<float> instanceBuffer = stackalloc float[bufferOut.Length];

            // Process each active playback instance
            for (int idx = _activeInstances.Count - 1; idx >= 0; idx--)
            {
                var instance = _activeInstances[idx];
                // Cleared per instance because a finishing instance fills only part of the buffer.
                instanceBuffer.Clear();

                var status = instance.GetAudioFrame(instanceBuffer);

                for (int i = 0; i < instanceBuffer.Length; i++)
                {
                    bufferOut[i] += instanceBuffer[i];
                }

                // Remove finished instances
                if (status == SourceStatus.Closed)
                {
                    // An instance is removed only on the call after its final samples, when it
                    // returns Closed with nothing copied.
                    _activeInstances.RemoveAt(idx);
                }
            }

            // Clamp to valid range
            for (int i = 0; i < bufferOut.Length; i++)
            {
                if (bufferOut[i] > 1.0f)
                {
                    bufferOut[i] = 1.0f;
                }
                else if (bufferOut[i] < -1.0f)
                {
                    bufferOut[i] = -1.0f;
                }
            }
        }

        return SourceStatus.Ok;
    }

    /// <summary>
    /// Plays audio samples, optionally looping.
    /// Multiple instances can play simultaneously.
    /// </summary>
    public void Play(float[] samples, bool loop = false)
    {
        // Empty clips are ignored, which also keeps a looping empty clip out of the copy loop.
        if (samples == null || samples.Length == 0)
        {
            return;
        }

        lock (_lock)
        {
            // The same array may be added many times; each instance keeps its own position but
            // shares the samples unchanged.
            _activeInstances.Add(new PlaybackInstance(samples, loop));
        }
    }

    /// <summary>
    /// Stops all playback instances.
    /// </summary>
    public void StopAll()
    {
        lock (_lock)
        {
            _activeInstances.Clear();
        }
    }

    /// <summary>
    /// Represents a single playback instance of audio samples.
    /// </summary>
    private class PlaybackInstance
    {
        private readonly float[] _samples;
        private readonly bool _loop;
        private int _position;
        private bool _active = true;

        public PlaybackInstance(float[] samples, bool loop)
        {
            _samples = samples;
            _loop = loop;
            _position = 0;
        }

        public SourceStatus GetAudioFrame(Span<float> bufferOut)
        {
            if (!_active)
            {
                return SourceStatus.Closed;
            }

            var numCopied = 0;
            var sampleLength = _samples.Length;

            while (numCopied < bufferOut.Length && _active)
            {
                if (_position >= sampleLength)
                {
                    if (_loop)
                    {
                        _position = 0;
                    }
                    else
                    {
                        _active = false;
                        break;
                    }
                }

                var copyLength = Math.Min(bufferOut.Length - numCopied, sampleLength - _position);
                _samples.AsSpan(_position, copyLength).CopyTo(bufferOut.Slice(numCopied));
                _position += copyLength;
                numCopied += copyLength;
            }

            // Return status indicating whether this instance is still playing
            return (!_active && numCopied <= 0) ? SourceStatus.Closed : SourceStatus.Ok;
        }
    }
}
