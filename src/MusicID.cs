/// <summary>
/// None is -1, so an unset MusicID field reads Default.
/// </summary>
public enum MusicID
{
    None = -1,
    Default = 0
}
