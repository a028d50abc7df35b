// Stand-in for Crosstales RTVoice: Speaker.isSpeaking and Silence() (the native voice's state), added for WtdNativeTtsManager.
namespace Crosstales.RTVoice
{
    public partial class Speaker
    {
        public bool isSpeaking => _source != null && _source.isPlaying;

        public void Silence()
        {
            _source.Stop();
        }
    }
}
