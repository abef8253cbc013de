/*
 * Turns a WAV asset into an AudioClip by walking its RIFF chunks: fmt sets the channel count and
 * rate and must describe 16-bit PCM, other chunks are skipped, and data is scaled to floats and
 * copied into a new clip. Each file name is decoded once and cached. Failures are logged and give
 * null, and they are not cached, so a later call tries the file again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BlackridgeArmory.Assets;

/// <summary>
/// Reads the plug-in's 16-bit PCM WAV files into AudioClips.
/// </summary>
internal static class AudioLoader
{
    private static readonly Dictionary<string, AudioClip> Cache = new();

    /// <summary>Logs a warning and returns null for a missing or unreadable file.</summary>
    public static AudioClip? LoadWav(string file)
    {
        if (Cache.TryGetValue(file, out var cached))
        {
            return cached;
        }

        try
        {
            using var reader = new BinaryReader(File.OpenRead(MeshLoader.AssetPath(file)));
            // The RIFF size is read only to move past it; a negative size is rejected.
            if (new string(reader.ReadChars(4)) != "RIFF" || reader.ReadInt32() < 0 || new string(reader.ReadChars(4)) != "WAVE")
            {
                throw new InvalidDataException("not a RIFF WAVE file");
            }

            int channels = 0, frequency = 0;
            // Ends only by returning a clip or by an exception; a file with no data chunk after
            // fmt runs out of bytes, and the resulting EndOfStreamException is caught below.
            while (true)
            {
                var chunk = new string(reader.ReadChars(4));
                var size = reader.ReadInt32();
                if (chunk == "fmt ")
                {
                    var format = reader.ReadInt16();
                    channels = reader.ReadInt16();
                    frequency = reader.ReadInt32();
                    // Skips the byte rate (4 bytes) and block align (2 bytes) to reach bits per
                    // sample.
                    reader.ReadBytes(6);
                    if (format != 1 || reader.ReadInt16() != 16)
                    {
                        throw new InvalidDataException("only 16-bit PCM is read");
                    }

                    // The fmt fields read so far take 16 bytes; any extension beyond them is
                    // skipped.
                    reader.ReadBytes(size - 16);
                }
                else if (chunk == "data" && channels > 0)
                {
                    // size counts bytes, and each 16-bit sample takes two of them.
                    var samples = new float[size / 2];
                    for (var i = 0; i < samples.Length; i++)
                    {
                        // Maps -32768..32767 onto -1 up to just under 1.
                        samples[i] = reader.ReadInt16() / 32768f;
                    }

                    // The clip length is per channel: 88200 interleaved stereo samples make a
                    // 44100-sample clip.
                    var clip = AudioClip.Create(Path.GetFileNameWithoutExtension(file), samples.Length / channels, channels, frequency, false);
                    clip.SetData(samples, 0);
                    return Cache[file] = clip;
                }
                else
                {
                    // Chunks are padded to an even size, so an odd size skips one extra byte: a
                    // size of 13 skips 14. A data chunk met before fmt is skipped here too,
                    // because channels is still 0.
                    reader.ReadBytes(size + (size & 1));
                }
            }
        }
        catch (Exception ex)
        {
            Plugin.Log.LogWarning($"Could not load sound '{file}': {ex.Message}");
            return null;
        }
    }
}
