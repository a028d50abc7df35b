// Stand-in for Crosstales RTVoice: the AudioClipGenerated delegate, called with the generated clip.
using UnityEngine;

namespace Crosstales.RTVoice
{
    public delegate void AudioClipGenerated(AudioClip clip);
}
