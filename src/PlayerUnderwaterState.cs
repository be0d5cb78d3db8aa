/// <summary>
/// Normal, Half and Full in that order, valued 0 to 2.
/// </summary>
public enum PlayerUnderwaterState
{
    Normal,
    Half,
    Full
}
