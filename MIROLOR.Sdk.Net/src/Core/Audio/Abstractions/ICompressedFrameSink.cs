using System;

namespace MIROLOR.Sdk.Net.src.Core.Audio.Abstractions;

/// <summary>
/// An audio data sink for compressed frames
/// </summary>
internal interface ICompressedFrameSink
{
    /// <summary>
    /// Writes compressed data to the sink
    /// </summary>
    /// <param name="compressedData">The data to write</param>
    void ProcessCompressedFrame(ReadOnlySpan<byte> compressedData);
}
