using System.Linq;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Types keys and text into the application that has the focus.
    /// </summary>
    public abstract class BaseKeyboardSimulator
    {
        public abstract void KeyDown(VirtualKeyCode keyCode);

        public abstract void KeyUp(VirtualKeyCode keyCode);

        /// <summary>
        /// Types one character, whatever key gives it on the keyboard.
        /// </summary>
        protected abstract void TypeCharacter(char character);

        public void KeyPress(VirtualKeyCode keyCode)
        {
            KeyDown(keyCode);
            KeyUp(keyCode);
        }

        public void ModifiedKeyStroke(VirtualKeyCode[] modifierKeyCodes, VirtualKeyCode keyCode)
        {
            ModifiedKeyStroke(modifierKeyCodes, new[] { keyCode });
        }

        /// <summary>
        /// Holds the modifiers down while the keys are pressed one after the other, then lets them go in reverse order.
        /// </summary>
        public void ModifiedKeyStroke(VirtualKeyCode[] modifierKeyCodes, VirtualKeyCode[] keyCodes)
        {
            foreach (VirtualKeyCode modifier in modifierKeyCodes)
            {
                KeyDown(modifier);
            }
            foreach (VirtualKeyCode keyCode in keyCodes)
            {
                KeyPress(keyCode);
            }
            foreach (VirtualKeyCode modifier in modifierKeyCodes.Reverse())
            {
                KeyUp(modifier);
            }
        }

        public void SimulateTextEntry(string text)
        {
            foreach (char character in text ?? string.Empty)
            {
                TypeCharacter(character);
            }
        }
    }
}
