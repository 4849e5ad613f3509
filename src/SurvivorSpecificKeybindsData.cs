/*
 * Holds one survivor body's Rewired keyboard, mouse and joystick maps under its body name.
 */
using Rewired;

namespace SurvivorSpecificKeybinds
{
    public class SurvivorSpecificKeybindsData
    {
        public string bodyName;
        public KeyboardMap keyboardMap;
        public MouseMap mouseMap;
        public JoystickMap joystickMap;
    }
}
