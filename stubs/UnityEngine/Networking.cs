// Stand-in for Unity's web access (WWW and UnityEngine.Networking.UnityWebRequest): http:// goes
// through HttpClient (so the http_proxy setting applies), file:// is read from disk; the request
// runs in the background and the coroutine that yields it waits until it is done.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class WebFetch
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>The body, or an error text; networkError tells a failed connection from an HTTP error status.</summary>
        internal static async Task<(byte[] data, string error, bool networkError)> Get(string url)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    return (File.ReadAllBytes(uri.LocalPath), null, false);
                }
                if (uri.Scheme != "http")
                {
                    return (null, "Unsupported URL scheme: " + uri.Scheme, true);
                }
                using (var response = await s_client.GetAsync(uri))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    return response.IsSuccessStatusCode
                        ? (body, null, false)
                        : (body, "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase, false);
                }
            }
            catch (Exception e)
            {
                return (null, e.GetBaseException().Message, true);
            }
        }
    }

    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool m_done;
        byte[] m_bytes;

        public WWW(string url)
        {
            WebFetch.Get(url).ContinueWith(t =>
            {
                (m_bytes, error, _) = t.Result;
                m_done = true;
            });
        }

        public override bool keepWaiting => !m_done;

        public string error { get; private set; }

        public Texture2D texture
        {
            get
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(m_bytes);
                return texture;
            }
        }

        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public sealed class DownloadHandler
    {
        internal byte[] m_data;

        public string text => m_data == null ? string.Empty : System.Text.Encoding.UTF8.GetString(m_data);
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public sealed class UnityWebRequest : IDisposable
    {
        readonly string m_url;

        UnityWebRequest(string url)
        {
            m_url = url;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public string error { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            WebFetch.Get(m_url).ContinueWith(t =>
            {
                bool networkError;
                (downloadHandler.m_data, error, networkError) = t.Result;
                isNetworkError = networkError;
                isHttpError = error != null && !networkError;
                op.m_done = true;
            });
            return op;
        }

        public void Dispose() { }
    }
}
