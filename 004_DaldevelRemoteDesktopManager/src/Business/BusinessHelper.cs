using System;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class BusinessHelper
    {
        public static object GetProperty(object source, string containerName, string propertyName)
        {
            object container = string.IsNullOrEmpty(containerName) ? source : GetPropertyValue(source, containerName);
            return container == null ? null : GetPropertyValue(container, propertyName);
        }

        private static object GetPropertyValue(object source, string propertyName)
        {
            PropertyInfo property = source.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return property?.GetValue(source);
        }
    }
}
