using UnityEngine;

public static class GFColor
{
    /// <summary>
    /// 0xAARRGGBB to a colour.
    /// </summary>
    public static Color UintToColor(uint color)
    {
        return new Color(((color >> 16) & 0xFF) / 255.0f, ((color >> 8) & 0xFF) / 255.0f, (color & 0xFF) / 255.0f, ((color >> 24) & 0xFF) / 255.0f);
    }
}
