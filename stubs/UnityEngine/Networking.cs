// Stand-in for the Unity engine: UnityWebRequest and WWW, answered on the next frame by the in-process web stand-ins (WebServices.WebServiceRouter).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.Networking;
using WebServices;

namespace UnityEngine.Networking
{
    public partial class DownloadHandler : IDisposable
    {
        internal byte[] _data;

        public string text => _data == null ? null : Encoding.UTF8.GetString(_data);

        public void Dispose()
        {
        }
    }

    public sealed partial class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public partial class UploadHandler : IDisposable
    {
        internal byte[] _data;

        public byte[] data => _data;

        public void Dispose()
        {
        }
    }

    public sealed partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            _data = data;
        }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public partial class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public UnityWebRequest()
        {
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// The timeout is stored but never read, so a request here never aborts, while Unity aborts
        /// the request once this many seconds pass.
        /// </summary>
        public int timeout { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        /// <summary>
        /// Calling this twice sends the request again here, while Unity throws
        /// InvalidOperationException when a request that was already sent is sent again.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            EngineLoop.RunNextFrame(() =>
            {
                WebResponseInfo response = WebRequests.Send(method, url, _headers, uploadHandler?.data);
                if (downloadHandler != null)
                {
                    downloadHandler._data = response.Body ?? Array.Empty<byte>();
                }
                if (response.StatusCode == 0)
                {
                    result = Result.ConnectionError;
                    error = response.Error;
                }
                else if (response.StatusCode >= 400)
                {
                    result = Result.ProtocolError;
                    error = "HTTP/1.1 " + WebRequests.StatusText(response.StatusCode);
                }
                else
                {
                    result = Result.Success;
                }
                operation.Complete();
            });
            return operation;
        }

        public void Dispose()
        {
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }

    internal static class WebRequests
    {
        internal static WebResponseInfo Send(string method, string url, Dictionary<string, string> headers, byte[] body)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return new WebResponseInfo { StatusCode = 0, Error = "Cannot connect to destination host" };
            }
            return WebServiceRouter.Send(new WebRequestInfo { Method = method, Uri = uri, Headers = new Dictionary<string, string>(headers), Body = body });
        }

        internal static string StatusText(long code)
        {
            string name = Enum.IsDefined(typeof(HttpStatusCode), (int)code) ? Regex.Replace(((HttpStatusCode)code).ToString(), "(?<=[a-z])(?=[A-Z])", " ") : "";
            return $"{code} {name}".Trim();
        }
    }
}

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        private byte[] _bytes;

        public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, ToDictionary(headers))
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            EngineLoop.RunNextFrame(() =>
            {
                WebResponseInfo response = WebRequests.Send(postData == null ? "GET" : "POST", url, headers ?? new Dictionary<string, string>(), postData);
                _bytes = response.Body ?? Array.Empty<byte>();
                if (response.StatusCode == 0)
                {
                    error = response.Error;
                }
                else if (response.StatusCode >= 400)
                {
                    error = WebRequests.StatusText(response.StatusCode);
                }
                isDone = true;
            });
        }

        public bool isDone { get; private set; }
        public string error { get; private set; }
        public string text => _bytes == null ? "" : Encoding.UTF8.GetString(_bytes);
        public override bool keepWaiting => !isDone;

        public void Dispose()
        {
        }

        private static Dictionary<string, string> ToDictionary(Hashtable headers)
        {
            var result = new Dictionary<string, string>();
            if (headers != null)
            {
                foreach (DictionaryEntry entry in headers)
                {
                    result[entry.Key.ToString()] = entry.Value?.ToString();
                }
            }
            return result;
        }
    }
}
