// Stand-in for Xamarin.Mac's Foundation.PreserveAttribute: tells the linker to keep members. No linker reads it here.
using System;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}
