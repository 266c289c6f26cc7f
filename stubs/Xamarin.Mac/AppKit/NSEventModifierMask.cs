// Stand-in for Xamarin.Mac's AppKit.NSEventModifierMask: the keyboard modifier flags, with the values of the macOS SDK.
using System;

namespace AppKit
{
    [Flags]
    public enum NSEventModifierMask : ulong
    {
        AlphaShiftKeyMask = 1 << 16,
        ShiftKeyMask = 1 << 17,
        ControlKeyMask = 1 << 18,
        AlternateKeyMask = 1 << 19,
        CommandKeyMask = 1 << 20
    }
}
