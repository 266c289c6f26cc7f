// Stand-in for Xamarin.Mac's Foundation.ExportAttribute: the Objective-C selector a member is exported under. No
// Objective-C runtime reads it here.
using System;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; }
    }
}
