/*
 * Bit values for mouse buttons and modifier keys that combine with OR; for example, Shift with the
 * left button is 5.
 */
namespace TorraNor.Drawing {
	
	public class KeyState {
		public const int None = 0;
		public const int LeftMouse = 1;
		public const int RightMouse = 2;
		public const int Shift = 4;
		public const int Control = 8;
		public const int MiddleMouse = 16;
		public const int Alt = 32;

        private KeyState() {
        }
	}
	
}
