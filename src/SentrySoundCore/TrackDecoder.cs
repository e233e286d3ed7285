namespace SentrySound.Core;

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using NAudio.Wave;
using NLayer;

/// <summary>Decodes MP3 and WAV files into mono float tracks.</summary>
public static class TrackDecoder
{
    /// <summary>Decodes an MP3 (NLayer) or WAV (NAudio) file, mixing its channels down to mono.</summary>
    /// <exception cref="Exception">The file can't be read as audio.</exception>
    public static DecodedTrack Decode(string path)
    {
        float[] samples;
        int rate;
        if (string.Equals(Path.GetExtension(path), ".mp3", StringComparison.OrdinalIgnoreCase))
        {
            using var mpeg = new MpegFile(path);
            samples = ReadMono(mpeg.ReadSamples, mpeg.Channels);
            rate = mpeg.SampleRate;
        }
        else
        {
            using var wave = new WaveFileReader(path);
            samples = ReadMono(wave.ToSampleProvider().Read, wave.WaveFormat.Channels);
            rate = wave.WaveFormat.SampleRate;
        }
        if (samples.Length == 0) throw new InvalidDataException($"No audio could be decoded from '{path}'.");

        int peak = 0;
        for (int i = 1; i < samples.Length; i++)
            if (Math.Abs(samples[i]) > Math.Abs(samples[peak])) peak = i;
        string hash = Convert.ToHexString(SHA256.HashData(MemoryMarshal.AsBytes(samples.AsSpan())));
        var info = new TrackInfo(Path.GetFileNameWithoutExtension(path), hash, samples.Length, rate);
        return new DecodedTrack(info, samples, peak);
    }

    /// <summary>Reads interleaved samples to the end and averages each frame's channels.</summary>
    static float[] ReadMono(Func<float[], int, int, int> read, int channels)
    {
        var mono = new List<float>();
        var buffer = new float[4096 * channels];
        int count;
        while ((count = read(buffer, 0, buffer.Length)) > 0)
        {
            for (int frame = 0; frame + channels <= count; frame += channels)
            {
                float sum = 0;
                for (int c = 0; c < channels; c++) sum += buffer[frame + c];
                mono.Add(sum / channels);
            }
        }
        return mono.ToArray();
    }
}
