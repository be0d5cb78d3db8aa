using System;

public static class GFString
{
    /// <summary>
    /// Percent-encodes the text for a URL form field.
    /// </summary>
    public static string EscapeURL(string text)
    {
        return Uri.EscapeDataString(text);
    }
}
