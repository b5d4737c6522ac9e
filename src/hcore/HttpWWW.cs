using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace hcore
{
    /// <summary>
    /// One fetch of an http:// or file:// URL, running in the background while frames go on.
    /// </summary>
    public class HttpWWW
    {
        private static readonly HttpClient client = new HttpClient();
        private Task<byte[]> _task;

        public string url { get; private set; }

        public static HttpWWW CreateWWWMethod(string url)
        {
            var www = new HttpWWW();
            www.url = url;
            www._task = url.StartsWith("file://")
                ? Task.Run(() => File.ReadAllBytes(new Uri(url).LocalPath))
                : Task.Run(() => client.GetByteArrayAsync(url));
            return www;
        }

        public bool isDone
        {
            get { return _task.IsCompleted; }
        }

        /// <summary>
        /// Null on success, the failure's message otherwise; null too while running.
        /// </summary>
        public string error
        {
            get { return _task.IsFaulted ? _task.Exception.InnerException.Message : _task.IsCanceled ? "canceled" : null; }
        }

        public byte[] bytes
        {
            get { return _task.IsCompletedSuccessfully ? _task.Result : new byte[0]; }
        }

        public void LoadImageIntoTexture(UnityEngine.Texture2D texture)
        {
            texture.LoadImage(bytes);
        }
    }
}
