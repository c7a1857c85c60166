/*
 * Fetches a URL into folder\fileName on a background thread. DownloadFile only starts the thread
 * and returns, and Download streams the response to disk in 80 KB chunks. Progress, success and
 * failure are raised on that worker thread, so handlers that touch UI must marshal back
 * themselves. Each call raises exactly one of success or failure.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace SharedClasses.Utils
{
    /// <summary>
    /// Downloads one file with the user's token on a background thread and reports progress, success or failure
    /// (raised on that thread).
    /// </summary>
    public class DownloadManager
    {
        public delegate void DownloadEvent(string url, string folder, string file);
        public delegate void DownloadProgressEvent(int percentDownloaded, string url, string folder, string file, object[] tags);

        public event DownloadEvent OnSuccessfulDownload;
        public event DownloadEvent OnFailedDownload;
        public event DownloadProgressEvent OnDownloadProgress;

        public void DownloadFile(string url, string token, string folder, string fileName, object[] tags)
        {
            Thread thread = new Thread(() => Download(url, token, folder, fileName, tags));
            // A background thread does not keep the process alive, so an unfinished download stops
            // when the application exits.
            thread.IsBackground = true;
            thread.Start();
        }

        private void Download(string url, string token, string folder, string fileName, object[] tags)
        {
            string path = Path.Combine(folder, fileName);
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // The same header as HolodeckClient.Utils.Http sends.
                if (!string.IsNullOrEmpty(token))
                    request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(path))
                {
                    long length = response.ContentLength;
                    long received = 0;
                    // Starting at -1 lets the first chunk report even 0%, and the comparison
                    // raises progress at most once per whole percent. With a length of 200000 and
                    // full 81920-byte reads, the events carry 40, 81 and 100.
                    int lastPercent = -1;
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        received += read;

                        // Without a length the progress stays unknown and only success is reported.
                        int percent = length > 0 ? (int)(received * 100 / length) : -1;
                        if (percent > lastPercent)
                        {
                            lastPercent = percent;
                            OnDownloadProgress?.Invoke(percent, url, folder, fileName, tags);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception ends here, including one thrown by a progress handler; the tags
                // are not passed to this event.
                OnFailedDownload?.Invoke(url, folder, fileName);
                return;
            }

            // Raised after the using blocks have closed the file, so handlers can open or move it
            // at once.
            OnSuccessfulDownload?.Invoke(url, folder, fileName);
        }
    }
}
