// Stand-in for UnityEngine.Networking.UnityWebRequest (not Unity's code): HTTP through HttpClient,
// and a path or file:// url read from disk.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data;
    }

    public class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient();
        public string url;
        public volatile bool isDone;
        public bool isNetworkError;
        public bool isHttpError;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri };
        }

        public void SendWebRequest()
        {
            // The request runs on a worker thread that writes the data and flags, while in Unity a
            // request completes on the main loop and SendWebRequest returns an operation to wait
            // on.
            Task.Run(async () =>
            {
                try
                {
                    if (url.Contains("://") && !url.StartsWith("file://"))
                    {
                        var response = await client.GetAsync(url);
                        isHttpError = !response.IsSuccessStatusCode;
                        downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                    }
                    else
                    {
                        downloadHandler.data = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url);
                    }
                }
                catch (Exception)
                {
                    isNetworkError = true;
                }
                isDone = true;
            });
        }

        // Nothing native to free here.
        public void Dispose()
        {
        }
    }
}
