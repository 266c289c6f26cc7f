/*
 * Pairs a byte array with an HttpWebResponse so one return value can carry both; the parameterless
 * constructor leaves both null.
 */
using System.Net;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class WebBrowserStreamBytesResult
    {
        public WebBrowserStreamBytesResult()
        {}

        public WebBrowserStreamBytesResult(byte[] byteArray, HttpWebResponse httpResponse)
        {
            ByteArray = byteArray;
            HttpResponse = httpResponse;
        }
        public byte[] ByteArray { get; set; }
        public HttpWebResponse HttpResponse { get; set; }
    }
}
