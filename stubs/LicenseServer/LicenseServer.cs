// Stand-in for the licence server that validates a serial and hands out its signed token (JWT).
// No licence can be had here: every request is refused, so the program stays in trial mode.
namespace Daldevel.Licensing
{
    public static class LicenseServer
    {
        public static bool TryGetSerialJwt(string serial, string installId, out string jwt, out string reason)
        {
            jwt = null;
            reason = string.IsNullOrEmpty(serial) ? "No serial" : "The licence server refused the serial";
            return false;
        }
    }
}
