/// <summary>
/// Four values, Linear, EasyIn, EasyOut and EasyOut3, numbered 0 to 3.
/// </summary>
public enum GFCurve
{
    Linear,
    EasyIn,
    EasyOut,
    EasyOut3
}
