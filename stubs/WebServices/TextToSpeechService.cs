// Stand-in for the cloud text-to-speech API (text:synthesize): speaks the request's text with espeak-ng and answers LINEAR16 WAV audio as base64.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace WebServices
{
    public static class TextToSpeechService
    {
        public static WebResponseInfo Handle(WebRequestInfo request)
        {
            // No API key or credentials are checked, unlike the real service, which rejects
            // unauthenticated requests.
            if (request.Method != "POST" || !request.Uri.AbsolutePath.EndsWith("/text:synthesize"))
            {
                return Json(404, Error(404, "Not found"));
            }
            JObject body;
            try
            {
                body = JObject.Parse(Encoding.UTF8.GetString(request.Body ?? Array.Empty<byte>()));
            }
            catch (Exception)
            {
                return Json(400, Error(400, "Invalid JSON payload received."));
            }
            // Only input.text is read, so a request carrying input.ssml gets the 400 below, unlike
            // the real service, which synthesizes SSML.
            string text = (string)body["input"]?["text"];
            if (string.IsNullOrEmpty(text))
            {
                return Json(400, Error(400, "Either `input.text` or `input.ssml` needs to be set."));
            }
            // Only ssmlGender picks the voice here; languageCode and the voice name are ignored,
            // whereas the real service selects the voice by them.
            bool female = string.Equals((string)body["voice"]?["ssmlGender"], "FEMALE", StringComparison.OrdinalIgnoreCase);
            int sampleRate = (int?)body["audioConfig"]?["sampleRateHertz"] ?? 0;
            byte[] wav;
            try
            {
                wav = Speak(text, female ? "en-us+f3" : "en-us+m3");
            }
            catch (Exception e)
            {
                return Json(500, Error(500, "Speech synthesis failed: " + e.Message));
            }
            if (sampleRate > 0)
            {
                wav = Resample(wav, sampleRate);
            }
            // audioEncoding, speakingRate and pitch in audioConfig are ignored, so a successful
            // answer is 16-bit PCM WAV, unlike the real service, which can also return MP3 or
            // OGG_OPUS and applies the rate and pitch.
            return Json(200, new JObject { ["audioContent"] = Convert.ToBase64String(wav) });
        }

        private static byte[] Speak(string text, string voice)
        {
            var info = new ProcessStartInfo("espeak-ng")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            info.ArgumentList.Add("--stdout");
            info.ArgumentList.Add("--stdin");
            info.ArgumentList.Add("-v");
            info.ArgumentList.Add(voice);
            using Process process = Process.Start(info);
            process.StandardInput.Write(text);
            process.StandardInput.Close();
            var output = new MemoryStream();
            process.StandardOutput.BaseStream.CopyTo(output);
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException(process.StandardError.ReadToEnd());
            }
            return Normalize(output.ToArray());
        }

        private static byte[] Normalize(byte[] wav)
        {
            int channels = BitConverter.ToInt16(wav, 22);
            int rate = BitConverter.ToInt32(wav, 24);
            int pos = 12;
            while (pos + 8 <= wav.Length && Encoding.ASCII.GetString(wav, pos, 4) != "data")
            {
                pos += 8 + BitConverter.ToInt32(wav, pos + 4);
            }
            int start = Math.Min(pos + 8, wav.Length);
            byte[] pcm = new byte[(wav.Length - start) / 2 * 2];
            Array.Copy(wav, start, pcm, 0, pcm.Length);
            return Wav(pcm, channels, rate);
        }

        private static byte[] Resample(byte[] wav, int rate)
        {
            int channels = BitConverter.ToInt16(wav, 22);
            int sourceRate = BitConverter.ToInt32(wav, 24);
            if (sourceRate == rate)
            {
                return wav;
            }
            int sourceFrames = (wav.Length - 44) / 2 / channels;
            int frames = (int)((long)sourceFrames * rate / sourceRate);
            byte[] pcm = new byte[frames * channels * 2];
            for (int i = 0; i < frames; i++)
            {
                double at = (double)i * sourceRate / rate;
                int i0 = Math.Min((int)at, sourceFrames - 1);
                int i1 = Math.Min(i0 + 1, sourceFrames - 1);
                double f = at - i0;
                for (int c = 0; c < channels; c++)
                {
                    short s0 = BitConverter.ToInt16(wav, 44 + (i0 * channels + c) * 2);
                    short s1 = BitConverter.ToInt16(wav, 44 + (i1 * channels + c) * 2);
                    BitConverter.GetBytes((short)Math.Round(s0 + (s1 - s0) * f)).CopyTo(pcm, (i * channels + c) * 2);
                }
            }
            return Wav(pcm, channels, rate);
        }

        private static byte[] Wav(byte[] pcm, int channels, int rate)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + pcm.Length);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)channels);
            writer.Write(rate);
            writer.Write(rate * channels * 2);
            writer.Write((short)(channels * 2));
            writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(pcm.Length);
            writer.Write(pcm);
            return stream.ToArray();
        }

        private static JObject Error(int code, string message) => new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } };

        private static WebResponseInfo Json(long status, JObject body) => new WebResponseInfo
        {
            StatusCode = status,
            Body = Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None))
        };
    }
}
