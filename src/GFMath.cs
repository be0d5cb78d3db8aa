using UnityEngine;

public static class GFMath
{
    /// <summary>
    /// The angle in degrees of the point (x, y) from the x axis.
    /// </summary>
    public static float GetAngleFromPos(float x, float y)
    {
        return Mathf.Atan2(y, x) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// The unit vector on the XZ plane at that angle from the x axis, so that
    /// GetDirFromAngle(GetAngleFromPos(x, z)) points at (x, 0, z).
    /// </summary>
    public static Vector3 GetDirFromAngle(float angle)
    {
        float radians = angle * Mathf.Deg2Rad;
        return new Vector3(Mathf.Cos(radians), 0.0f, Mathf.Sin(radians));
    }

    /// <summary>
    /// a - b wrapped into [-180, 180].
    /// </summary>
    public static float AngleDif(float a, float b)
    {
        return Mathf.Repeat(a - b + 180.0f, 360.0f) - 180.0f;
    }

    public static float CurvedDistribution(float t, GFCurve curve)
    {
        switch (curve)
        {
        case GFCurve.EasyIn:
            return t * t;
        case GFCurve.EasyOut:
            return 1.0f - (1.0f - t) * (1.0f - t);
        case GFCurve.EasyOut3:
            return 1.0f - (1.0f - t) * (1.0f - t) * (1.0f - t);
        }
        return t;
    }
}
