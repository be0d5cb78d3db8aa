/// <summary>
/// Only Default, fixed at zero, which an unset field also reads.
/// </summary>
public enum Layers
{
    Default = 0
}
