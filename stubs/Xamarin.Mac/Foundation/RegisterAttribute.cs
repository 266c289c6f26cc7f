// Stand-in for Xamarin.Mac's Foundation.RegisterAttribute: the Objective-C class name a managed class is registered
// under. No Objective-C runtime reads it here.
using System;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
