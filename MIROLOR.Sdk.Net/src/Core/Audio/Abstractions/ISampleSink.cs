using System;

namespace MIROLOR.Sdk.Net.src.Core.Audio.Abstractions;

/// <summary>
/// An audio data sink for uncompressed samples
/// </summary>
internal interface ISampleSink
{
    /// <summary>
    /// Writes audio frames to the sink
    /// </summary>
    /// <param name="bufferIn">The audio data to write</param>
    void PutAudioFrame(ReadOnlySpan<float> bufferIn);
}
