// Stand-in for the Unity engine: AudioClip (samples kept), AudioSource on the game clock, AudioMixer; no sound is output.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class AudioClip : Object
    {
        private float[] _data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0 : (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _data = new float[lengthSamples * channels]
            };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, _data, offsetSamples * channels, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }
    }

    public partial class AudioSource : Behaviour
    {
        private bool _playing;
        private float _time;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying => _playing;

        public float time
        {
            get => _time;
            set => _time = clip == null ? 0 : Mathf.Clamp(value, 0, clip.length);
        }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            if (_playing)
            {
                _time = 0;
            }
            _playing = true;
        }

        public void Stop()
        {
            _playing = false;
            _time = 0;
        }

        internal override void EngineEnabled()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        internal override void EngineDisabled()
        {
            Stop();
        }

        internal override void EngineTick()
        {
            if (!_playing || clip == null)
            {
                return;
            }
            // Scaled Time.deltaTime drives playback, so a timeScale of 0 pauses it, unlike Unity,
            // where audio playback ignores timeScale.
            _time += Time.deltaTime;
            if (_time < clip.length)
            {
                return;
            }
            if (loop && clip.length > 0)
            {
                _time %= clip.length;
            }
            else
            {
                _playing = false;
                _time = 0;
            }
        }
    }

}

namespace UnityEngine.Audio
{
    public partial class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }

        /// <summary>
        /// A name reads false until SetFloat has stored it, and SetFloat accepts any name, unlike
        /// Unity, which reads or sets only parameters the mixer exposes.
        /// </summary>
        public bool GetFloat(string name, out float value) => _parameters.TryGetValue(name, out value);
    }
}
