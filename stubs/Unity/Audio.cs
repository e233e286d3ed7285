// Stand-in for Unity's audio (UnityEngine): clips hold samples and sources play them on the real
// clock; nothing reaches a sound device.
namespace UnityEngine;

using System;

public enum AudioRolloffMode { Logarithmic, Linear, Custom }

public static class AudioSettings
{
    public static double dspTime => Time.Now;
    public static int outputSampleRate => 48000;
}

public sealed class AudioClip : Object
{
    float[] _data;

    public int frequency { get; private set; }
    public int samples { get; private set; }
    public int channels { get; private set; }

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };

    public bool SetData(float[] data, int offsetSamples)
    {
        int start = offsetSamples * channels;
        Array.Copy(data, 0, _data, start, Math.Min(data.Length, _data.Length - start));
        return true;
    }

    /// <summary>The first channel's sample of a frame; silence outside the clip.</summary>
    internal float Sample(int frame) => frame >= 0 && frame < samples ? _data[frame * channels] : 0f;
}

public sealed class AudioSource : Behaviour
{
    int _startSample;
    double _startTime;
    bool _playing;
    float _volume = 1f;

    public AudioSource(IntPtr pointer) : base(pointer) { }

    public AudioClip clip { get; set; }
    public bool playOnAwake { get; set; }
    public bool loop { get; set; }
    public bool mute { get; set; }
    public float spatialBlend { get; set; }
    public float dopplerLevel { get; set; }
    public float minDistance { get; set; }
    public float maxDistance { get; set; }
    public AudioRolloffMode rolloffMode { get; set; }
    public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }

    /// <summary>The play position, advancing with the clock while playing.</summary>
    public int timeSamples
    {
        get { Advance(); return _playing ? (int)Position : _startSample; }
        set { _startSample = value; _startTime = Time.Now; }
    }

    /// <summary>False once the clip has played to its end.</summary>
    public bool isPlaying { get { Advance(); return _playing; } }

    public void Play()
    {
        _playing = clip != null;
        _startTime = Time.Now;
    }

    public void Stop()
    {
        _playing = false;
        _startSample = 0;
    }

    /// <summary>The clip's samples from the play position on, times the volume.</summary>
    public void GetOutputData(float[] samples, int channel)
    {
        int position = timeSamples;
        for (int i = 0; i < samples.Length; i++) samples[i] = _playing && !mute ? clip.Sample(position + i) * volume : 0f;
    }

    void Advance()
    {
        if (_playing && (clip == null || Position >= clip.samples)) Stop();
    }

    double Position => _startSample + (Time.Now - _startTime) * clip.frequency;
}

public sealed class AudioListener : Behaviour
{
    public AudioListener(IntPtr pointer) : base(pointer) { }

    public static float volume { get; set; } = 1f;
    public static bool pause { get; set; }

    /// <summary>The sum of what the playing sources give, times the master volume.</summary>
    public static void GetOutputData(float[] samples, int channel)
    {
        Array.Clear(samples);
        var buffer = new float[samples.Length];
        foreach (AudioSource source in FindObjectsOfType<AudioSource>())
        {
            source.GetOutputData(buffer, channel);
            for (int i = 0; i < samples.Length; i++) samples[i] += buffer[i] * volume;
        }
    }
}
