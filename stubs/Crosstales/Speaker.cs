// Stand-in for Crosstales RTVoice: Speaker, the native voice (speaks a text with espeak-ng through an AudioSource on the engine clock, tells whether it is speaking and silences it, or makes a clip of it).
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Crosstales.RTVoice
{
    public partial class Speaker : MonoBehaviour
    {
        private const float SilentSecondsPerCharacter = 0.07f;

        private static Speaker s_instance;

        private AudioSource _source;

        public static Speaker Instance
        {
            get
            {
                if (s_instance == null)
                {
                    return new GameObject("Speaker").AddComponent<Speaker>();
                }

                return s_instance;
            }
        }

        private void Awake()
        {
            s_instance = this;
            DontDestroyOnLoad(gameObject);
            _source = gameObject.AddComponent<AudioSource>();
        }

        /// <summary>
        /// Text is always spoken with the Spanish espeak-ng voice, and no voice, rate, pitch or
        /// volume can be passed, unlike RTVoice's SpeakNative, which takes them as arguments.
        /// </summary>
        public string SpeakNative(string text)
        {
            Debug.Log("[speech] " + text);
            _source.clip = Synthesize(text);
            _source.Play();
            return Guid.NewGuid().ToString();
        }

        public AudioClip Generate(string text)
        {
            AudioClip clip = Synthesize(text);
            clip.name = text;
            return clip;
        }

        public bool isSpeaking => _source != null && _source.isPlaying;

        public void Silence()
        {
            _source.Stop();
        }

        // espeak-ng writes a 44-byte WAV header then 16-bit mono PCM; without it the clip is silence of the text's length.
        private static AudioClip Synthesize(string text)
        {
            byte[] wav = null;
            try
            {
                var info = new ProcessStartInfo("espeak-ng") { RedirectStandardOutput = true, UseShellExecute = false };
                info.ArgumentList.Add("-v");
                info.ArgumentList.Add("es");
                info.ArgumentList.Add("--stdout");
                info.ArgumentList.Add(text);
                using var process = Process.Start(info);
                using var buffer = new System.IO.MemoryStream();
                process.StandardOutput.BaseStream.CopyTo(buffer);
                process.WaitForExit();
                wav = buffer.ToArray();
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }

            if (wav == null || wav.Length <= 44)
            {
                int rate = 22050;
                return AudioClip.Create("speech", Mathf.Max(1, (int)(text.Length * SilentSecondsPerCharacter * rate)), 1, rate, false);
            }

            int frequency = BitConverter.ToInt32(wav, 24);
            var samples = new float[(wav.Length - 44) / 2];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = BitConverter.ToInt16(wav, 44 + i * 2) / 32768f;
            }

            var clip = AudioClip.Create("speech", samples.Length, 1, frequency, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
