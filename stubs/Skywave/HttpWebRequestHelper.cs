// Stand-in for Skywave.Net.HttpWebRequestHelper (the maker's library): an HTTP GET on a worker thread with tries, progress and cancel.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Skywave.Threading;

namespace Skywave.Net
{
    public class HttpWebRequestHelper
    {
        private static readonly HttpClient _Http = new HttpClient();

        /// <summary>Raised on the worker thread as data arrives.</summary>
        public event EventHandler Download_ProgressChanged;
        /// <summary>Raised once on the worker thread: on success, failure or cancel.</summary>
        public event EventHandler<DownloadCompletedEventArgs> Download_Completed;
        /// <summary>0-100, or null while the total size is unknown.</summary>
        public double? Download_ProgressInPercent { get; private set; }

        /// <summary>GETs <paramref name="url"/>, up to <paramref name="tries"/> times until one succeeds.
        /// DownloadedData is a byte[], string or MemoryStream as <typeparamref name="T"/> asks. Setting
        /// IsCanceled on <paramref name="cancel"/> (may be null) stops it and completes it as failed.</summary>
        public void Download<T>(string url, int tries, CancellationToken cancel)
        {
            Task.Run(async () =>
            {
                object data = null;
                Exception error = null;
                for (int i = 0; i < Math.Max(1, tries) && data == null; i++)
                {
                    try
                    {
                        if (cancel != null && cancel.IsCanceled) throw new OperationCanceledException("Download canceled: " + url);
                        using (HttpResponseMessage response = await _Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                        {
                            response.EnsureSuccessStatusCode();
                            long? total = response.Content.Headers.ContentLength;
                            var ms = new MemoryStream();
                            using (Stream stream = await response.Content.ReadAsStreamAsync())
                            {
                                var buffer = new byte[65536];
                                int n;
                                while ((n = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                                {
                                    if (cancel != null && cancel.IsCanceled) break;
                                    ms.Write(buffer, 0, n);
                                    Download_ProgressInPercent = total > 0 ? ms.Length * 100.0 / total.Value : (double?)null;
                                    Download_ProgressChanged?.Invoke(this, EventArgs.Empty);
                                }
                            }
                            if (cancel != null && cancel.IsCanceled) throw new OperationCanceledException("Download canceled: " + url);
                            ms.Position = 0;
                            data = typeof(T) == typeof(byte[]) ? ms.ToArray() : typeof(T) == typeof(string) ? (object)new StreamReader(ms).ReadToEnd() : ms;
                        }
                    }
                    catch (Exception e)
                    {
                        error = e;
                        if (cancel != null && cancel.IsCanceled) break;
                    }
                }
                Download_Completed?.Invoke(this, new DownloadCompletedEventArgs(data != null, data, data != null ? null : error));
            });
        }
    }

    public class DownloadCompletedEventArgs : EventArgs
    {
        public DownloadCompletedEventArgs(bool isSuccess, object downloadedData, Exception exception)
        {
            IsSuccess = isSuccess; DownloadedData = downloadedData; Exception = exception;
        }

        public bool IsSuccess { get; private set; }
        public object DownloadedData { get; private set; }
        public Exception Exception { get; private set; }
    }
}
