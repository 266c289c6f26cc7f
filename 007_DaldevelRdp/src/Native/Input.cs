using System;

namespace Daldevel.Rdp.Native
{
    public static class Input
    {
        [Flags]
        public enum TouchEventType : uint
        {
            Down = NativeRdp.Ffi.FREERDP_TOUCH_DOWN,
            Up = NativeRdp.Ffi.FREERDP_TOUCH_UP,
            Motion = NativeRdp.Ffi.FREERDP_TOUCH_MOTION,
            HasPressure = NativeRdp.Ffi.FREERDP_TOUCH_HAS_PRESSURE,
        }
    }
}
