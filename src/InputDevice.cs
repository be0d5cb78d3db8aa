/// <summary>
/// Two values: Joystick is 0 and Keyboard is 1.
/// </summary>
public enum InputDevice
{
    Joystick,
    Keyboard
}
