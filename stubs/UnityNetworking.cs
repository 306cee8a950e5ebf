// Stand-in for UnityEngine.Networking (UnityWebRequest), not Unity itself: the members the plug-in
// calls. SendWebRequest really sends the request over HTTP with HttpClient and finishes before the
// coroutine resumes on the next frame.
using System;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandlerRaw
    {
        public readonly byte[] data;
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandlerBuffer
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequestAsyncOperation : YieldInstruction
    {
        public bool isDone = true;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        readonly string _url, _method;
        readonly HttpRequestMessage _message;
        public UploadHandlerRaw uploadHandler;
        public DownloadHandlerBuffer downloadHandler;
        public int timeout;
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            _url = url;
            _method = method;
            _message = new HttpRequestMessage(new HttpMethod(method), url);
        }

        public void SetRequestHeader(string name, string value)
        {
            if (!_message.Headers.TryAddWithoutValidation(name, value))
                (_message.Content ??= new ByteArrayContent(new byte[0])).Headers.TryAddWithoutValidation(name, value);
        }

        /// <summary>
        /// Sends the request and waits for the whole response before returning, so the operation is
        /// already done; in Unity the request runs in the background until isDone.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var contentHeaders = _message.Content?.Headers;
            if (uploadHandler != null)
            {
                var body = new ByteArrayContent(uploadHandler.data);
                if (contentHeaders != null) foreach (var h in contentHeaders) body.Headers.TryAddWithoutValidation(h.Key, h.Value);
                _message.Content = body;
            }
            try
            {
                // A timeout of 0 means 100 seconds here; in Unity 0 means no timeout.
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(timeout > 0 ? timeout : 100) };
                using var response = client.Send(_message);
                responseCode = (long)response.StatusCode;
                if (downloadHandler != null) downloadHandler.text = response.Content.ReadAsStringAsync().Result;
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() => _message.Dispose();
    }
}
