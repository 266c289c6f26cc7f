using System.Net.Http;

namespace Daldevel.Utils
{
    /// <summary>
    /// Creates the HTTP clients that the web service helpers share.
    /// </summary>
    public static class HttpUtils
    {
        public static HttpClient CreateHttpClient()
        {
            return new HttpClient();
        }
    }
}
