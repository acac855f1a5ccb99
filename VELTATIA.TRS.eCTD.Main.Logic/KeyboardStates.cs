using System;

using System.Runtime.InteropServices;

namespace VELTATIA.TRS.eCTD.Main.Logic
{
    public class KeyboardStates
    {
        public const byte VK_SHIFT = 0x10;
        public const byte VK_CONTROL = 0x11;
        public const byte VK_ALT = 0x12;

        [DllImport("user32.dll")]
        private static extern int GetKeyboardState(ref byte pbKeyState);

        /// <summary>
        /// Reads the whole keyboard state and tests the high bit of the key's byte, which is set
        /// while the key is down. Otherwise gives false.
        /// </summary>
        public bool GetKeyState(byte bKeyCode)
        {
            Byte[] lpKeyState = new Byte[256];

            // Passing the first element by reference lets the API fill all 256 entries. A byte key
            // code always indexes inside that range.
            GetKeyboardState(ref lpKeyState[0]);

            if ((lpKeyState[bKeyCode] & 0x80) != 0)
            {
                return true;
            }

            return false;
        }
    }
}
