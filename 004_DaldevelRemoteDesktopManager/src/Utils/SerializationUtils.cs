using System;
using System.Text.Json;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.Utils
{
    public static class SerializationUtils
    {
        public static string SaveObjectToString(object value)
        {
            return JsonSerializer.Serialize(value, value.GetType());
        }

        public static T LoadObjectFromString<T>(string value, bool silent)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(value);
            }
            catch (Exception ex) when (silent)
            {
                LogManager.LogSilentError(ex);
                return default;
            }
        }
    }
}
