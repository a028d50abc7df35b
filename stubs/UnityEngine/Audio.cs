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
        private readonly List<float> _oneShotsLeft = new List<float>();
        private bool _playing;
        private bool _paused;
        private float _time;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying => _playing || _oneShotsLeft.Count > 0;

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
            _paused = false;
        }

        public void Pause()
        {
            if (_playing)
            {
                _playing = false;
                _paused = true;
            }
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _time = 0;
            _oneShotsLeft.Clear();
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null)
            {
                _oneShotsLeft.Add(clip.length / Math.Abs(pitch == 0 ? 1 : pitch));
            }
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
            float dt = Time.deltaTime * pitch;
            for (int i = _oneShotsLeft.Count - 1; i >= 0; i--)
            {
                _oneShotsLeft[i] -= Time.deltaTime;
                if (_oneShotsLeft[i] <= 0)
                {
                    _oneShotsLeft.RemoveAt(i);
                }
            }
            if (!_playing || clip == null)
            {
                return;
            }
            _time += dt;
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

        public bool GetFloat(string name, out float value) => _parameters.TryGetValue(name, out value);
    }
}
