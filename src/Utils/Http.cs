using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace HolodeckClient.Utils
{
    /// <summary>
    /// Requests to the web server. Replies arrive off the UI thread through responseEventListener and
    /// errorEventListener, together with the exact url string that was requested, so listeners
    /// recognise their replies by comparing it with a BuildUri result.
    /// </summary>
    public static class Http
    {
        public static event HttpResponseEvent responseEventListener;
        public static event HttpResponseErrorEvent errorEventListener;

        /// <summary>
        /// GetAsync gives up after this time and reports false.
        /// </summary>
        private const int GetTimeoutMilliseconds = 3000;

        /// <summary>
        /// Base address with a trailing "/", for example "https://127.0.0.1:443/".
        /// </summary>
        public static string BuildUri(string ip, int port, bool https)
        {
            return (https ? "https://" : "http://") + ip + ":" + port + "/";
        }

        public static string BuildUri(string ip, int port)
        {
            return BuildUri(ip, port, true);
        }

        /// <summary>
        /// Uses the saved web server port, so it gives the same string as BuildUri(ip, port, https).
        /// </summary>
        public static string BuildUri(string ip, bool https)
        {
            return BuildUri(ip, https ? LSSettings.WebserverHttpsPort : LSSettings.WebserverHttpPort, https);
        }

        public static string BuildUri(string ip)
        {
            return BuildUri(ip, true);
        }

        /// <summary>
        /// Sends the request; a non-empty query is appended to the url after "?". The token goes in
        /// the Authorization header, the body (not for GET) as JSON.
        /// </summary>
        public static async void SendRequest(Method method, string url, string query, string token, string body)
        {
            try
            {
                HttpWebRequest request = CreateRequest(string.IsNullOrEmpty(query) ? url : url + "?" + query, token);
                request.Method = method.ToString();
                if (method != Method.GET && body != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    request.ContentType = "application/json";
                    using (Stream stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                        await stream.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
                }
                using (WebResponse response = await request.GetResponseAsync().ConfigureAwait(false))
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string text = await reader.ReadToEndAsync().ConfigureAwait(false);
                    responseEventListener?.Invoke(method, url, text);
                }
            }
            catch (Exception e)
            {
                ResponseCode code = (e as WebException)?.Response is HttpWebResponse r && r.StatusCode == HttpStatusCode.Unauthorized ? ResponseCode.TOKEN_INVALID : ResponseCode.REQUEST_FAILED;
                errorEventListener?.Invoke(method, url, e.Message, code);
            }
        }

        /// <summary>
        /// Short-timeout https GET of path on ip:port; true when the server answers with success.
        /// </summary>
        public static async Task<bool> GetAsync(string ip, string port, string path, string token = null)
        {
            try
            {
                HttpWebRequest request = CreateRequest(BuildUri(ip, int.Parse(port), true) + path.TrimStart('/'), token);
                Task<WebResponse> responseTask = request.GetResponseAsync();
                if (await Task.WhenAny(responseTask, Task.Delay(GetTimeoutMilliseconds)).ConfigureAwait(false) != responseTask)
                {
                    request.Abort();
                    return false;
                }
                // A status other than success throws a WebException instead.
                using (await responseTask.ConfigureAwait(false))
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static HttpWebRequest CreateRequest(string url, string token)
        {
            HttpWebRequest request = WebRequest.CreateHttp(url);
            if (!string.IsNullOrEmpty(token))
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
            return request;
        }
    }
}
