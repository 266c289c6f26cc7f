using CoreGraphics;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The keyboard simulator of the Mac: keyboard events posted to the system's event stream.
    /// </summary>
    public class MacKeyboardSimulator : BaseKeyboardSimulator
    {
        private readonly CGEventSource source = new CGEventSource(CGEventSourceStateID.HidSystem);

        public override void KeyDown(VirtualKeyCode keyCode) => Post((ushort)keyCode, true, null);

        public override void KeyUp(VirtualKeyCode keyCode) => Post((ushort)keyCode, false, null);

        protected override void TypeCharacter(char character)
        {
            Post(0, true, character.ToString());
            Post(0, false, character.ToString());
        }

        private void Post(ushort keyCode, bool keyDown, string text)
        {
            var keyEvent = new CGEvent(source, keyCode, keyDown);
            if (text != null)
            {
                keyEvent.SetUnicodeString(text);
            }
            CGEvent.Post(keyEvent, CGEventTapLocation.HID);
        }
    }
}
