/*
 * Builds Google Cloud Text-to-Speech synthesize requests and reads their replies. GetTTs wraps the
 * text and a gender flag in nested serializable classes, and CreateApiRequest turns them into a
 * JSON POST body. The returned UnityWebRequest is not sent here. The caller must send it and wait
 * for it to finish before passing it to GetAudio, which parses the buffered response text.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class GoogleCloudTextToSpeech
{
    private static UnityWebRequest CreateApiRequest(string url, string method, object body)
    {
        // A string body is sent unchanged, any other non-null object goes through JsonUtility, and
        // a null body leaves no upload data.
        string bodyString = null;
        if (body is string)
        {
            bodyString = (string) body;
        }
        else if (body != null)
        {
            // JsonUtility writes only public fields of serializable types, which is why each
            // nested request class carries [System.Serializable]; a male request becomes
            // {"input":{"text":...},"voice":{"name":"en-US-Standard-D","ssmlGender":"MALE","languageCode":"en-US"},"audioConfig":{"audioEncoding":"LINEAR16"}}.
            bodyString = JsonUtility.ToJson(body);
        }

        Debug.Log(bodyString);
        // The buffer download handler keeps the whole reply, so GetAudio can later read
        // downloadHandler.text.
        UnityWebRequest www = new UnityWebRequest
        {
            url = url,
            method = method,
            downloadHandler = new DownloadHandlerBuffer(),
            uploadHandler = new UploadHandlerRaw(string.IsNullOrEmpty(bodyString) ? null : Encoding.UTF8.GetBytes(bodyString))
        };
        
        www.SetRequestHeader("Accept", "application/json");
        www.SetRequestHeader("Content-Type", "application/json");
        www.timeout = 60;
        
        return www;
    }

    public static UnityWebRequest GetTTs(string text, bool maleGender)
    {
        GoogleCloudTextToSpeechRequestData requestData = new GoogleCloudTextToSpeechRequestData(text, maleGender);
        return CreateApiRequest(
            "https://texttospeech.googleapis.com/v1/text:synthesize?key=YOUR_GOOGLE_CLOUD_API_KEY", "POST",
            requestData);
    }

    public static string GetAudio(UnityWebRequest request)
    {
        // Only audioContent is mapped; in this API it holds the synthesized audio as a base64
        // string, which is returned undecoded.
        var resData = JsonUtility.FromJson<AudioResponse>(request.downloadHandler.text);
        return resData.audioContent;
    }

    [System.Serializable]
    public class AudioResponse
    {
        public string audioContent;
    }
    
    
    [System.Serializable]
    private class GoogleCloudTextToSpeechInput
    {
        public string text;
    }

    [System.Serializable]
    private class GoogleCloudTextToSpeechAudioConfig
    {
        public string audioEncoding = "LINEAR16";
    }

    [System.Serializable]
    private class GoogleCloudTextToSpeechVoice
    {
        public string name;
        public string ssmlGender;
        public string languageCode = "en-US";

        /// <summary>
        /// One flag picks both the voice name and the gender, so the two always agree.
        /// </summary>
        public GoogleCloudTextToSpeechVoice(bool maleGender)
        {
            name = maleGender ? "en-US-Standard-D" : "en-US-Standard-C";
            ssmlGender = maleGender ? "MALE" : "FEMALE";
        }
    }
    
    [System.Serializable]
    private class GoogleCloudTextToSpeechRequestData
    {
        public GoogleCloudTextToSpeechInput input;
        public GoogleCloudTextToSpeechVoice voice;
        public GoogleCloudTextToSpeechAudioConfig audioConfig;

        public GoogleCloudTextToSpeechRequestData(string text, bool maleGender)
        {
            input = new GoogleCloudTextToSpeechInput { text = text };
            voice = new GoogleCloudTextToSpeechVoice(maleGender);
            audioConfig = new GoogleCloudTextToSpeechAudioConfig();
        }
    }
}
