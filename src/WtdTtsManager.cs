/*
 * Routes text-to-speech requests to one of two engines it adds to its own game object: a native
 * engine and a Google Cloud engine. Native speech is used only when the language is null or the
 * default en-US and the saved setting enables it. Every other speech call, as well as the language
 * list and the sample rate, goes to the cloud engine. Instance lazily creates the singleton from a
 * Resources prefab, or from a bare object if that prefab is missing, while Awake destroys
 * duplicates and keeps the survivor across scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;

//Public Interface for interacting with TTS Manager
public class WtdTtsManager : MonoBehaviour, IWtdTtsManager
{
    private static WtdTtsManager _Instance;
    public static WtdTtsManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                var prefab = Resources.Load<GameObject>("Prefabs/WtdTtsManager");
                // The Resources prefab is preferred so its serialized setup is used; either way,
                // Awake adds both engines.
                if (prefab != null)
                {
                    prefab = Instantiate(prefab);
                    prefab.name = "[Singleton]WtdTtsManager";
                    _Instance = prefab.GetComponent<WtdTtsManager>();
                }
                else
                {
                    _Instance = new GameObject("[Singleton]WtdTtsManager").AddComponent<WtdTtsManager>();
                }
            }
            return _Instance;
        }
    }

    private WtdNativeTtsManager _nativeTts;
    private WtdGoogleCloudTtsManager _googleCloudTts;

    private void Awake()
    {
        // A second copy, such as one placed in a scene after Instance already made one, destroys
        // itself before adding any engines.
        if (_Instance != null && _Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        DontDestroyOnLoad(gameObject);
        _Instance = this;
        
        _googleCloudTts = gameObject.AddComponent<WtdGoogleCloudTtsManager>();
        _nativeTts = gameObject.AddComponent<WtdNativeTtsManager>();
    }

    public static string GetDefaultLanguage()
    {
        return "en-US";
    }


    /// <summary>
    /// Example: null or en-US with useNativeTts on picks native; fr-FR picks the cloud engine
    /// whatever the setting.
    /// </summary>
    private bool UseNativeTTs(string languageCode)
    {
        if (_nativeTts == null) { return false; }

        if (languageCode != null && languageCode != GetDefaultLanguage())
        {
            return false;
        }

        return SaveDataManager.Instance.GetGameSettings().useNativeTts;
    }

    public void Init()
    {
    }

    /// <summary>
    /// True if the cloud engine is speaking; otherwise the native engine's answer when it exists,
    /// else false.
    /// </summary>
    public bool IsSpeaking()
    {
        var googleSpeaking = _googleCloudTts.IsSpeaking();
        if (googleSpeaking == true)
        {
            return googleSpeaking;
        }

        if (_nativeTts != null)
        {
            return _nativeTts.IsSpeaking();
        }

        return googleSpeaking;
    }

    public void SilenceAll()
    {
        _googleCloudTts.SilenceAll();

        if ( _nativeTts != null)
        {
            _nativeTts.SilenceAll();
        }
    }

    public void Speak(string text, Gender? gender = null, string languageCode = null)
    {
        // Characters are counted with the behaviour logger before routing, whichever engine
        // speaks.
        GameBehaviorLogger.Instance.IncrementTtsCharacters(text);
        
        if (UseNativeTTs(languageCode)) {
            _nativeTts.Speak(text, gender, languageCode);
            return;
        } 
        _googleCloudTts.Speak(text, gender, languageCode);
    }

    /// <summary>
    /// Not an iterator itself, so it counts the characters and picks the engine immediately,
    /// returning that engine's enumerator even if the caller never runs it.
    /// </summary>
    public IEnumerator SpeakAndWait(string text, Gender? gender = null, string languageCode = null)
    {
        GameBehaviorLogger.Instance.IncrementTtsCharacters(text);
        
        if (UseNativeTTs(languageCode)) {
            return _nativeTts.SpeakAndWait(text, gender, languageCode);
        }
        return _googleCloudTts.SpeakAndWait(text, gender, languageCode);
    }

    public void GenerateAudioClip(string text, Gender? gender, Crosstales.RTVoice.AudioClipGenerated callback,
        string languageCode = null)
    {
        GameBehaviorLogger.Instance.IncrementTtsCharacters(text);

        if (UseNativeTTs(languageCode)) {
            _nativeTts.GenerateAudioClip(text, gender, callback, languageCode);
            return;
        }
        _googleCloudTts.GenerateAudioClip(text, gender, callback, languageCode);
    }

    public float? GetTtsEndOfClipCutOffTime(string languageCode)
    {
        if (UseNativeTTs(languageCode)) {
            return _nativeTts.GetTtsEndOfClipCutOffTime(languageCode);
        }
        return _googleCloudTts.GetTtsEndOfClipCutOffTime(languageCode);
    }

    public Dictionary<string, string> GetLanguageOptionsForFrontEnd()
    {
        return _googleCloudTts.GetLanguageOptionsForFrontEnd();
    }

    public void SetSampleRate(double sampleRate)
    {
        _googleCloudTts.SetSampleRate(sampleRate);
    }
}
