// Stand-in for Unity's UnityWebRequest (not the real engine): http(s) through HttpClient, a path or file:// from disk.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient http = new HttpClient();
        readonly string url;

        UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        /// <summary>Seconds before the request gives up; 0 waits as long as it takes.</summary>
        public int timeout { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Send(op);
            return op;
        }

        async void Send(UnityWebRequestAsyncOperation op)
        {
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    using (var cancel = new CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : Timeout.InfiniteTimeSpan))
                        downloadHandler.text = await http.GetStringAsync(url, cancel.Token);
                }
                else
                {
                    downloadHandler.text = File.ReadAllText(url.StartsWith("file://") ? new Uri(url).LocalPath : url);
                }
                result = Result.Success;
            }
            catch (Exception e)
            {
                result = e is HttpRequestException h && h.StatusCode != null ? Result.ProtocolError : Result.ConnectionError;
                error = e.Message;
            }
            op.Finish();
        }

        /// <summary>
        /// Empty in this stub; Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }
}
