// Stand-in for the Unity engine: VideoPlayer on the clock (prepares from the file's MP4 header, plays in unscaled time, fires its events; no pixels).
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        RenderTexture,
        MaterialOverride
    }

    public enum VideoAspectRatio
    {
        FitHorizontally,
        FitInside,
        FitOutside
    }

    public enum VideoAudioOutputMode
    {
        AudioSource,
        Direct
    }

    public sealed partial class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private bool _preparing;
        private bool _playWhenPrepared;
        private bool _playOnEnablePending;
        private double _time;
        private double _length;
        private Texture _texture;
        private AudioSource _targetAudioSource;

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public string url { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public RenderTexture targetTexture { get; set; }
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Fixed at 30 whatever the file holds, unlike Unity, which reports the clip's own frame
        /// rate; frame and its setter build on this value.
        /// </summary>
        public float frameRate => 30f;
        public double length => isPrepared ? _length : 0;
        public Texture texture => isPrepared ? (renderMode == VideoRenderMode.RenderTexture && targetTexture != null ? targetTexture : _texture) : null;

        public double time
        {
            get => _time;
            set => _time = isPrepared ? Math.Clamp(value, 0, _length) : Math.Max(value, 0);
        }

        public long frame
        {
            get => (long)Math.Floor(_time * frameRate);
            set => time = value / (double)frameRate;
        }


        /// <summary>
        /// trackIndex is ignored and the source is only stored, unlike Unity, which keeps a target
        /// source per audio track and plays sound through it.
        /// </summary>
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => _targetAudioSource = source;

        public void Prepare()
        {
            if (!isPrepared && !_preparing)
            {
                _preparing = true;
                EngineLoop.RunNextFrame(FinishPrepare);
            }
        }

        public void Play()
        {
            if (isPlaying || !enabled)
            {
                return;
            }
            _playOnEnablePending = false;
            if (!isPrepared)
            {
                _playWhenPrepared = true;
                Prepare();
                return;
            }
            StartPlaying();
        }

        public void Pause()
        {
            if (!isPrepared && _preparing)
            {
                _playWhenPrepared = false;
            }
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
            _preparing = false;
            _playWhenPrepared = false;
            _time = 0;
            _texture = null;
        }

        private void StartPlaying()
        {
            Debug.Log("Video play " + Path.GetFileName(SourcePath()));
            if (_time >= _length)
            {
                _time = 0;
            }
            isPlaying = true;
        }

        private string SourcePath()
        {
            string path = url;
            if (path != null && path.StartsWith("file://"))
            {
                path = new Uri(path).LocalPath;
            }
            return path ?? "";
        }

        private void FinishPrepare()
        {
            if (!_preparing || _destroyed)
            {
                return;
            }
            _preparing = false;
            string path = SourcePath();
            if (!File.Exists(path))
            {
                _playWhenPrepared = false;
                // A missing file only logs here; Unity also raises errorReceived, an event this
                // stub lacks.
                Debug.LogError($"VideoPlayer cannot play url : {path}");
                return;
            }
            else
            {
                ReadMp4Header(path);
            }
            _texture = new Texture { name = Path.GetFileName(path) };
            isPrepared = true;
            prepareCompleted?.Invoke(this);
            if (_playWhenPrepared)
            {
                _playWhenPrepared = false;
                StartPlaying();
            }
        }

        private void ReadMp4Header(string path)
        {
            // Length defaults to one second, and only an mvhd box at top level or inside moov
            // replaces it, unlike Unity, which reads the clip's real duration.
            _length = 1;
            byte[] data = File.ReadAllBytes(path);
            ReadBoxes(data, 0, data.Length);
        }

        private void ReadBoxes(byte[] data, int start, int end)
        {
            int pos = start;
            while (pos + 8 <= end)
            {
                long size = ReadUInt(data, pos, 4);
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                int header = 8;
                if (size == 1 && pos + 16 <= end)
                {
                    size = (long)ReadUInt(data, pos + 8, 8);
                    header = 16;
                }
                else if (size == 0)
                {
                    size = end - pos;
                }
                if (size < header || pos + size > end)
                {
                    return;
                }
                int body = pos + header;
                if (type == "moov")
                {
                    ReadBoxes(data, body, (int)(pos + size));
                }
                else if (type == "mvhd" && body + 32 <= end)
                {
                    bool v1 = data[body] == 1;
                    long timescale = ReadUInt(data, body + (v1 ? 20 : 12), 4);
                    long duration = ReadUInt(data, body + (v1 ? 24 : 16), v1 ? 8 : 4);
                    if (timescale > 0)
                    {
                        _length = (double)duration / timescale;
                    }
                }
                pos += (int)size;
            }
        }

        private static long ReadUInt(byte[] data, int offset, int count)
        {
            long value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }

        internal override void EngineEnabled()
        {
            _playOnEnablePending = playOnAwake;
        }

        internal override void EngineDisabled()
        {
            Stop();
        }

        internal override void EngineTick()
        {
            if (_playOnEnablePending)
            {
                _playOnEnablePending = false;
                if (playOnAwake && !string.IsNullOrEmpty(SourcePath()))
                {
                    Play();
                }
            }
            if (!isPlaying)
            {
                return;
            }
            _time += Time.unscaledDeltaTime;
            if (_time >= _length)
            {
                if (isLooping)
                {
                    _time = _length > 0 ? _time % _length : 0;
                }
                else
                {
                    _time = _length;
                    isPlaying = false;
                }
                loopPointReached?.Invoke(this);
            }
        }
    }
}
