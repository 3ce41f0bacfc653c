using System;

using MIROLOR.Sdk.Net.Domain.Audio;

namespace MIROLOR.Sdk.Net.Core.Audio.Abstractions;

/// <summary>
/// An audio data source for uncompressed samples
/// </summary>
internal interface ISampleSource
{
    /// <summary>
    /// Fills the buffer with the next frame of samples
    /// </summary>
    /// <param name="bufferOut">The buffer to fill</param>
    SourceStatus GetAudioFrame(Span<float> bufferOut);
}
