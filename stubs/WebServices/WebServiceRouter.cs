// Stand-in for the internet: routes the web requests the code makes to the in-process web service stand-ins by host.
using System.Collections.Generic;

namespace WebServices
{
    public class WebRequestInfo
    {
        public string Method;
        public System.Uri Uri;
        public Dictionary<string, string> Headers;
        public byte[] Body;
    }

    public class WebResponseInfo
    {
        public long StatusCode;
        public byte[] Body;
        public string Error;
    }

    public static class WebServiceRouter
    {
        public static WebResponseInfo Send(WebRequestInfo request)
        {
            switch (request.Uri.Host)
            {
                case "texttospeech.googleapis.com":
                    return TextToSpeechService.Handle(request);
                case "api.twitch.tv":
                case "twitch-access.example":
                    return TwitchService.Handle(request);
                // Any other host gets status 0 with an error text, as for an unreachable host.
                default:
                    return new WebResponseInfo { StatusCode = 0, Error = "Cannot resolve destination host" };
            }
        }
    }
}
