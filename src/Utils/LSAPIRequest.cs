/*
 * Declares the callback shapes for HTTP replies, errors and an unreachable webserver, plus the
 * request methods and error codes they pass along.
 */
using Newtonsoft.Json;

namespace HolodeckClient.Utils
{
    public delegate void HttpResponseEvent(Method method, string url, string response);
    public delegate void HttpResponseErrorEvent(Method method, string url, string message, ResponseCode code);
    public delegate void HttpFailedToReachWebserver();

    public enum Method
    {
        GET,
        POST,
        PUT,
        DELETE
    }

    /// <summary>
    /// ERROR is 0, the default of an unset ResponseCode.
    /// </summary>
    public enum ResponseCode
    {
        ERROR = 0,
        EXISTS,
        REQUEST_FAILED,
        TOKEN_INVALID,
        NO_ERROR_CODE,
    }
}
