using UnityEngine;

/// <summary>
/// Ids of the six action mappings handled by InputPlayers. Count sizes the mapping table.
/// </summary>
public class PlayerActionMappingId
{
    // Handled in InputPlayers.cs:
    public const int JoystickFull = 0;      // for "joystick 1,2,3,4"
    /// <summary>
    /// Left and right split one joystick per pair, 1 with 3 and 2 with 4.
    /// </summary>
    public const int JoystickLeft = 1;      // for "joystick 1,3" or "joystick 2,4"
    public const int JoystickRight = 2;     // for "joystick 1,3" or "joystick 2,4"
    public const int KeyboardFull = 3;      // for "ASWD+1" or "IJKL+,"
    public const int KeyboardLeft = 4;      // for "ASWD+1" or "IJKL+,"
    public const int KeyboardRight = 5;     // for "ASWD+1" or "IJKL+,"

    public const int Count = 6;
}
