using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NoUIOptionAttribute : Attribute
    {
    }
}
