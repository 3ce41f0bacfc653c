/*
 * Abstracts a sound that loads into float samples; the file-backed kind keeps only a path and
 * reads the WAV file each time Load runs.
 */
using System;
using MIROLOR.Sdk.Net.Core.Audio.Sources;
namespace MIROLOR.Sdk.Net.Domain.Audio;

public abstract class SoundSource
{
    internal abstract float[] Load();

    /// <summary>
    /// Does not open the file, so read errors appear only when Load is called.
    /// </summary>
    public static SoundSource FromFile(string filePath) => new FileSoundSource(filePath);

    private sealed class FileSoundSource : SoundSource
    {
        private readonly string _filePath;

        public FileSoundSource(string filePath)
        {
            // A null path fails here, at construction, instead of later inside Load.
            _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
        }

        internal override float[] Load()
        {
            return WavFileReader.LoadFromFile(_filePath);
        }

        public override string ToString() => $"File: {_filePath}";
    }
}
