/*
 * Decodes RIFF/WAVE audio from an embedded resource, a file or a stream into one mono float array
 * at 48 kHz. LoadFromStream checks the RIFF, WAVE and fmt tags in fixed order, reads the format
 * fields and skips chunks until it reaches data. It then converts 8, 16, 24 or 32-bit integer PCM,
 * or 32-bit IEEE float, averaging the channels of each frame. Other sample rates go through linear
 * interpolation in ResampleAudio. The BinaryReader disposes the stream it wraps, including one
 * passed in by a caller.
 */
using System.IO;
using System.Text;

namespace MIROLOR.Sdk.Net.Core.Audio.Sources;

internal static class WavFileReader
{
    /// <summary>
    /// Loads an embedded WAV file from the specified assembly.
    /// </summary>
    public static float[] LoadFromEmbeddedResource(string resourceName, Type assemblyType)
    {
        var assembly = assemblyType.Assembly;
        // GetManifestResourceStream yields null for an unknown name, which becomes a
        // FileNotFoundException naming the resource and assembly.
        using var stream = assembly.GetManifestResourceStream(resourceName);
        if (stream == null)
        {
            throw new FileNotFoundException($"Embedded resource '{resourceName}' not found in assembly '{assembly.FullName}'");
        }

        return LoadFromStream(stream);
    }

    /// <summary>
    /// Loads a WAV file from disk and converts it to 48kHz float audio samples.
    /// </summary>
    /// <param name="filePath">Path to the WAV file.</param>
    /// <returns>Array of float audio samples at 48kHz.</returns>
    public static float[] LoadFromFile(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        return LoadFromStream(stream);
    }

    /// <summary>
    /// Loads a WAV file from a stream and converts it to 48kHz float audio samples.
    /// </summary>
    public static float[] LoadFromStream(Stream stream)
    {
        using var reader = new BinaryReader(stream);
        // Read RIFF chunk
        var riffChunkID = Encoding.ASCII.GetString(reader.ReadBytes(4));
        if (riffChunkID != "RIFF")
        {
            throw new InvalidDataException("Invalid WAV file: Missing RIFF header");
        }

        // The declared RIFF size is ignored; the real stream end bounds the chunk search.
        reader.ReadInt32(); // File size

        var format = Encoding.ASCII.GetString(reader.ReadBytes(4));
        if (format != "WAVE")
        {
            throw new InvalidDataException("Invalid WAV file: Missing WAVE header");
        }

        // Read fmt chunk
        var fmtChunkID = Encoding.ASCII.GetString(reader.ReadBytes(4));
        // The fmt chunk must directly follow the WAVE tag; a file with any other chunk first is
        // rejected.
        if (fmtChunkID != "fmt ")
        {
            throw new InvalidDataException("Invalid WAV file: Missing fmt chunk");
        }

        // The first 16 bytes of fmt hold format, channels, rate, byte rate, block align and bits.
        // Byte rate and block align are read only to advance the reader.
        var fmtSize = reader.ReadInt32();
        var audioFormat = reader.ReadInt16(); // PCM = 1
        var numChannels = reader.ReadInt16();
        var sampleRate = reader.ReadInt32();
        var byteRate = reader.ReadInt32();
        var blockAlign = reader.ReadInt16();
        var bitsPerSample = reader.ReadInt16();

        // Skip extra fmt bytes if present
        if (fmtSize > 16)
        {
            // Example: an 18-byte fmt chunk skips 2 extra bytes. A format tag other than 1 or 3 is
            // still rejected below.
            reader.ReadBytes(fmtSize - 16);
        }

        // Find and read data chunk
        string dataChunkID;
        int dataSize;

        do
        {
            dataChunkID = Encoding.ASCII.GetString(reader.ReadBytes(4));
            dataSize = reader.ReadInt32();

            if (dataChunkID != "data")
            {
                // Chunks are padded to even length, so an odd size skips one more byte: a 25-byte
                // chunk skips 26.
                reader.ReadBytes(dataSize + (dataSize & 1));
            }
        } while (dataChunkID != "data" && stream.Position < stream.Length);

        // Position and Length are read only after a non-data chunk was skipped, and then the
        // stream must support seeking.
        if (dataChunkID != "data")
        {
            throw new InvalidDataException("Invalid WAV file: Missing data chunk");
        }

        // Read audio samples
        var totalSamples = dataSize / (bitsPerSample / 8) / numChannels;
        var samples = new float[totalSamples];

        if (audioFormat == 1) // PCM
        {
            if (bitsPerSample == 16)
            {
                for (var i = 0; i < totalSamples; i++)
                {
                    float sample = 0;
                    for (var ch = 0; ch < numChannels; ch++)
                    {
                        var pcmSample = reader.ReadInt16();
                        // -32768 maps to -1.0 and 32767 to about 0.99997.
                        sample += pcmSample / 32768.0f;
                    }
                    // Channels are averaged to mono: a stereo frame of 0.5 and -0.5 becomes 0.
                    samples[i] = sample / numChannels;
                }
            }
            else if (bitsPerSample == 8)
            {
                for (var i = 0; i < totalSamples; i++)
                {
                    float sample = 0;
                    for (var ch = 0; ch < numChannels; ch++)
                    {
                        var pcmSample = reader.ReadByte();
                        // 8-bit data is unsigned with 128 as silence: 0 maps to -1 and 255 to
                        // about 0.992.
                        sample += (pcmSample - 128) / 128.0f;
                    }
                    samples[i] = sample / numChannels;
                }
            }
            else if (bitsPerSample == 24)
            {
                for (var i = 0; i < totalSamples; i++)
                {
                    float sample = 0;
                    for (var ch = 0; ch < numChannels; ch++)
                    {
                        var b1 = reader.ReadByte();
                        var b2 = reader.ReadByte();
                        var b3 = reader.ReadByte();
                        // Little-endian bytes assemble a 24-bit value. The bytes 00 00 80 give
                        // 0x800000, which sign extension turns into -8388608, or -1.0.
                        int pcmSample = (b3 << 16) | (b2 << 8) | b1;
                        // Sign extend
                        if ((pcmSample & 0x800000) != 0)
                        {
                            pcmSample |= unchecked((int)0xFF000000);
                        }
                        sample += pcmSample / 8388608.0f;
                    }
                    samples[i] = sample / numChannels;
                }
            }
            else if (bitsPerSample == 32)
            {
                for (var i = 0; i < totalSamples; i++)
                {
                    float sample = 0;
                    for (var ch = 0; ch < numChannels; ch++)
                    {
                        var pcmSample = reader.ReadInt32();
                        // Dividing by 2^31 maps the full int range onto [-1, 1).
                        sample += pcmSample / 2147483648.0f;
                    }
                    samples[i] = sample / numChannels;
                }
            }
            else
            {
                throw new NotSupportedException($"Unsupported bit depth: {bitsPerSample}");
            }
        }
        else if (audioFormat == 3) // IEEE Float
        {
            if (bitsPerSample == 32)
            {
                for (var i = 0; i < totalSamples; i++)
                {
                    float sample = 0;
                    for (var ch = 0; ch < numChannels; ch++)
                    {
                        // Float samples are taken as stored, with no scaling or clipping.
                        sample += reader.ReadSingle();
                    }
                    samples[i] = sample / numChannels;
                }
            }
            else
            {
                throw new NotSupportedException($"Unsupported float bit depth: {bitsPerSample}");
            }
        }
        else
        {
            throw new NotSupportedException($"Unsupported audio format: {audioFormat}");
        }

        // Resample to 48kHz if needed
        if (sampleRate != 48000)
        {
            // Callers get 48 kHz output whatever the file's rate.
            samples = ResampleAudio(samples, sampleRate, 48000);
        }

        return samples;
    }

    /// <summary>
    /// Simple linear resampling to 48kHz.
    /// </summary>
    private static float[] ResampleAudio(float[] input, int inputSampleRate, int outputSampleRate)
    {
        // Equal rates return the input array itself, not a copy.
        if (inputSampleRate == outputSampleRate)
        {
            return input;
        }

        var ratio = (double)inputSampleRate / outputSampleRate;
        // The ratio is input over output: 24 kHz to 48 kHz gives 0.5, so 1000 inputs become 2000
        // outputs.
        var outputLength = (int)(input.Length / ratio);
        var output = new float[outputLength];

        for (var i = 0; i < outputLength; i++)
        {
            var srcIndex = i * ratio;
            var srcIndexInt = (int)srcIndex;
            var fraction = srcIndex - srcIndexInt;

            // With a ratio of 0.5, output 3 reads position 1.5, the mean of input[1] and input[2].
            // The last input position has no right neighbour, so it is copied as is.
            if (srcIndexInt + 1 < input.Length)
            {
                // Linear interpolation
                output[i] = (float)(input[srcIndexInt] * (1 - fraction) + input[srcIndexInt + 1] * fraction);
            }
            else if (srcIndexInt < input.Length)
            {
                output[i] = input[srcIndexInt];
            }
        }

        return output;
    }
}
