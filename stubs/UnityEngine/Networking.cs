// Stand-in for UnityEngine.Networking.UnityWebRequest: Get reads the address for real (a file:
// address from disk, anything else over HTTP) when SendWebRequest is called.
using System;
using System.IO;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        readonly string url;
        public Result result { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string url) => this.url = url;
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public AsyncOperation SendWebRequest()
        {
            try
            {
                var uri = new Uri(url);
                using var client = new HttpClient();
                // This blocks until the whole body is read, where Unity's request returns at once
                // and finishes on later frames; an HTTP error status ends in ConnectionError, not
                // ProtocolError.
                downloadHandler.text = uri.IsFile ? File.ReadAllText(uri.LocalPath) : client.GetStringAsync(uri).GetAwaiter().GetResult();
                result = Result.Success;
            }
            catch (Exception)
            {
                result = Result.ConnectionError;
            }
            return new AsyncOperation();
        }

        public void Dispose() { }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}
