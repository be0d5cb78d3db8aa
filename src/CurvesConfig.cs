using UnityEngine;

/// <summary>
/// Animation curves shared by the scripts.
/// </summary>
public class CurvesConfig : MonoBehaviourSingleton<CurvesConfig>
{
    public float m_chestLidMoveDuration = 0.5f;
    /// <summary>
    /// From 0 to 1 over a time from 0 to 1.
    /// </summary>
    public AnimationCurve m_chestLidMove = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f));
}
