/*
 * Gives tests a free loopback port, a one-shot HTTPS server and a scoped trust rule for its
 * certificate. ServeOnce accepts one client on a caller-owned TcpListener, completes TLS with the
 * embedded self-signed certificate, and reads the request line and headers. It answers with a
 * fixed JSON body and closes. The default check rejects a self-signed certificate, so a client can
 * only reach ServeOnce while a TrustTestCertificate scope is open. That method swaps the
 * process-wide validation callback and restores the previous one on dispose.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace HolodeckClient.Tests
{
    /// <summary>
    /// A one-request HTTPS server on 127.0.0.1 for the web-server client's tests (the client speaks https), and free ports.
    /// </summary>
    internal static class TestWebServer
    {
        /// <summary>
        /// Self-signed certificate for CN=127.0.0.1 (PKCS#12, empty password).
        /// </summary>
        private const string TestCertificate =
            "MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcBMBwGCiqGSI" +
            "b3DQEMAQMwDgQIsp/wttUN6M8CAggAgIIDaG5WKVuOoOSZaCfklEG0r3TtVqgcBt5qVjTtaMeUbxAtkYthxqXSsxUxFSqaFiY+dltDLY70+JIG" +
            "mI5tzue16QPpcq8iYP723DpqXYwjbsnen3fN5LWuPP/n6vJ7vzkIrz9onCgDDG444VIOahvoRoVC1kgpvFlDoyKCtC0E7AGcAFeNFD7fU5Mkj9" +
            "evLOxU+nVmv4jOqUne0YGaC1vMyXzxxflG+0tl3/PPbGjlKLR0HNbM17Pk8wIFzODWhYiS8FZ5oTyVxX60qgppylx1Z4EP2wDMB738PKeMUkw2" +
            "EVuvoKuuBIS5ZzQmyhhDBwUsdYz0vG59T64smHoKPSeTi5CZ6PzzZu4z+zR9UEbsIMByCzJGWfsrEcNjazx5NvHM8V1YDV/5wQnXh5alzVvACb" +
            "yXBBbBUmqwzSVRGCZfY+wyQIWI9MnYm3yeROrZy9XfHJz9FWd8M/iuwohoD7PvO/IzXzwpmptrwrdebWtTiH11ikojzl3QU03AXrAFUlxbYLPY" +
            "4WUYf5kBu1LY5mgVlc9KgL7D/EVrIGH2lwV7MUxzrhFKq0FB3Ytwm9s83BViqi2lF7MwGPHvORrpCNcY+XOKVtRk9XmihsoCO04CbGbKI7ScMW" +
            "ZPgZEZp4e6XCrRs8wdGTYO+zLtZWJa9P9jhzvaDijd619zNiBiKU9NR+FcJqbPbDn12kLZTYfKonoGVe1jLJZyps0cD5Z8j9J/JQ7AVHDz9zt7" +
            "xFLeqZfaYAPKfCR3ly1EDTiMzqVvBkLLgF0jd1Q5p3Ahp4CXG5hVKQe+DsdpO2BW15G9lsNcuafnkk7Tk3O6UJBV+KO1uaTZAz8wYCequ+HNlx" +
            "z9TkBrGnwY0pmUiFVAQsMZ1NhZc3i0Uyt4hhWCIKgnDKxfgCYU4Y2RgO6CKrzofQKqfkjaybQWtZa3x61+4F2iK+9rkCAvo5GJYj8QcpHdiKaH" +
            "ZG/YyKvewUeFY4IgS0TuRnaB+M6WXzdwQF/VdL0LN6VTvZelEtDXJC5mzdMVw0G9kkq0bgn84DF0jz2HLD49euqWvjaLZOSBixyVK6P2sp+PoY" +
            "PRoQGotVfbKTuDlH4TBb5S/PCJTVIi9lXB22y9ksnZWq7VyoEIhITBccONVi9x17NPjY6HxXDst3lsXtTV8rc6gNevqjBnrIuqMIIFQQYJKoZI" +
            "hvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4ECJ7AHwLnWq2GAgIIAASCBMjQUYovbS" +
            "l0oXhwtQo7yNxVowk35uVCJaDuRd7lsJvpkJmVys4Nz/XEQDs50FAmUkpib9u9paVPIXLVURXGq4XarXwKrQZN2m8tmzzyhKTDi8a+a2W8IA0r" +
            "6USek909btbnNCQpIvGsWeV9ojTX7w1rLtGr1sILX/+raiqLCuWh7Dfkwsn5QdgiixGU4kuGOlyBgkkYi+vFOC0ws14kqMCH3zI+H1dXoqo68W" +
            "9+xjtuGbYEy3R2m73hS1oe7HKjjqiQ63Aq3H1VPn7bGjtJFPMChp0Ixk5OhiJFscMyTtYOvbtsXR1+d0QyDlekBAqLU6+CiPsabJeIsIjyYpH+" +
            "yG1m4uNLmqfqjF+iASKwrBrjSNDopYyEyr8CDg0s0yfmHQSVlPI3Z0BhQishqRRPAT7Kh0qRgKSGTtzjQIO006VtMJW9Vo+K8ttsnlkMND6Jvw" +
            "1vhUYYzTKCen1XviizvbmAmvkcSdD/ONNiWzZcL7aYGjCMAM/0bQf0Qq4MoLvkb3F7kZTBddOIQY5G1hp3EyWsfdrVVkV8Sdx1Ef/NtmqLv5ye" +
            "NVcnVMB7XukTqdVdojiHR2vKOJcS6OD0rCaM9XdQ8QQgToYNElSnURrc9cBJIZxkF0qIHKYIzR0xhYUmZKnNETKJvMY3NK4MSdYqfNA2MHaqyF" +
            "uK6Kh8QFQuny65ijsRvSpUvFqJ8UE+0AaDKpBm4ArMBzLY2IJhDC/d1050MlHSRl52Z+/tuamlHPwWbeUUNGs4rCO/VHfa2ajTeJ4mkqkArukW" +
            "4AfiUTkymJ/OrkrRV8/54zpKPYMrY0mCJlC/72I1gWRlTlMRiGmipxIe3H64NKW3iKCQfe3h++wnjJYqiuLmemyigM4Hnn3A0N9d7oKdzaUoMD" +
            "dNw5AB57n0YC47MV2tlgqOx6kUL7pVrP2p+3JUzrJ5F0kaKymiyt1a8rUwQQ023f1oemFnp43eFBWmz0+1+AVuPy+2p3HF8GgWJfytBiSZtJfa" +
            "4GaaRQ5lPaUzxmcoQQbvIeZAOJlMYNN2hi/8h9diP4DtTGe1T9kCaiw5BJ7Ikz5SUIAAdPSudLo+J987X0oxHpJyBRSgZlr5ozyAqW70WnQwwi" +
            "qts/fd5TI9tZuma70BXgFrIXe1FNT4nXEFcGxCAqcHuAOY0KzQ6yF8LIgZaCZoPxoQoQmEsFJmPiEHq7JhInyiRNWPuLaAxIgim5uo04KZvMk8" +
            "CesffNEkIMIb9qUtl5QgiceQ76n3xDheA1yLWQ4MXYpx5O9GBKdQegyMbpI5+Zcyop6PA4XVEJWctSRhaLtdBEahVVCDGs6KkMjLo5rS86pifo" +
            "ctGrDZ//lJUBVGowxzRBzxIF66kX0etYnfitr3LADMBqsl+gz9TI66w9HVR1gCIgVmS/7O7RHIi8g2KY0FAEPogDs7nSneaPI4qyeT9U/snJEl" +
            "TPhnt4iX0tM55Lx+TNHaRIVd9o/HVI2ullFxk9yPT8tTO9ISdPvbzHGONg7Hi2Dy7rfPgslTwtYyrzsP+1NCha5xq/O5jDZs4elKBH/GUaqlPa" +
            "BjzvvInBJIimq5QoqcXsVn659ul7hAA639GzneDru5puKhxQmT4iQoz1fYJmMih2nZuyAMB0V9Kf+XVHhQh84xJTAjBgkqhkiG9w0BCRUxFgQU" +
            "rUBYcM8X6sCDvle0tkot3BmopJAwMTAhMAkGBSsOAwIaBQAEFIqtjwSORl12UU3gvIZvTRwDz3IWBAipdlDq8Njm/gICCAA=";

        /// <summary>
        /// Loaded once with an empty password and shared, so the TLS handshake and the trust
        /// callback use the same certificate.
        /// </summary>
        private static readonly X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(TestCertificate), "");

        /// <summary>
        /// A port on 127.0.0.1 that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            // Binding to port 0 makes the system assign an unused port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping frees the port again, so the caller can bind it or use it as a refused
            // target.
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Answers one request with the body and hands back the request line and headers it read.
        /// </summary>
        public static Task<string> ServeOnce(TcpListener listener, string body)
        {
            // Runs on a pool thread so the test can make its client call while the server waits.
            // The request text comes back through the task.
            return Task.Run(() =>
            {
                // Accepts exactly one client. Disposing both the client and the stream after the
                // reply closes the connection, as the "Connection: close" header announces.
                using (TcpClient client = listener.AcceptTcpClient())
                using (SslStream ssl = new SslStream(client.GetStream()))
                {
                    // Server-side TLS handshake. It fails unless the client accepts this
                    // certificate.
                    ssl.AuthenticateAsServer(certificate);
                    StringBuilder request = new StringBuilder();
                    StreamReader reader = new StreamReader(ssl);
                    string line;
                    // Stops at the blank line that ends the headers, or at end of stream when
                    // ReadLine returns null. Any request body is not read.
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                        request.AppendLine(line);
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    // Content-Length counts UTF-8 bytes, not characters, so a body of "é" gives 2.
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                    ssl.Write(head, 0, head.Length);
                    ssl.Write(bytes, 0, bytes.Length);
                    ssl.Flush();
                    // The request line and each header, each followed by a line break from
                    // AppendLine.
                    return request.ToString();
                }
            });
        }

        /// <summary>
        /// Accepts the test certificate, and only it, until the result is disposed.
        /// </summary>
        public static IDisposable TrustTestCertificate()
        {
            // Saved so disposing the result can put the earlier callback back.
            RemoteCertificateValidationCallback previous = ServicePointManager.ServerCertificateValidationCallback;
            // Compares certificate hash strings. Every other certificate, even one that would
            // normally validate, is refused while this callback is installed.
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) => cert != null && cert.GetCertHashString() == certificate.GetCertHashString();
            // The callback is process-wide, so nested scopes must be disposed in reverse order or
            // an outer scope's callback would be restored too early.
            return new Restore(() => ServicePointManager.ServerCertificateValidationCallback = previous);
        }

        /// <summary>
        /// Turns an action into an IDisposable so a using block can undo a setting. Each Dispose
        /// call runs the action again.
        /// </summary>
        private class Restore : IDisposable
        {
            private readonly Action restore;
            public Restore(Action restore) { this.restore = restore; }
            public void Dispose() => restore();
        }
    }
}
