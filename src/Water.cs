/*
 * Holds one water height in static fields, which the getters return and the splash and ripple
 * effects sit on. Each frame the live instance moves that height toward
 * WaveGenerator.WaterLevelTarget, moves its transform with it and tells Game when it arrives.
 * Session start restores the height the instance had on Awake, and both session calls then forward
 * to WaveGenerator.
 */
using UnityEngine;

/// <summary>
/// The sea of the level scene. Its level moves toward WaveGenerator.WaterLevelTarget at m_speed
/// units a second, and its transform with it.
/// </summary>
public class Water : MonoBehaviour
{
    public float m_speed = 0.5f;

    private static Water m_instance;
    private static float m_level;
    private float m_startLevel;

    private void Awake()
    {
        m_instance = this;
        m_startLevel = transform.position.y;
        m_level = m_startLevel;
    }

    public static void OnStartLevelSession()
    {
        if (m_instance)
        {
            m_level = m_instance.m_startLevel;
        }
        WaveGenerator.OnStartLevelSession();
    }

    public static void OnEndLevelSession()
    {
        WaveGenerator.OnEndLevelSession();
    }

    public static float GetWaterLevel()
    {
        return m_level;
    }

    public static float GetWaterLevelAt(Vector3 pos)
    {
        return m_level;
    }

    public static Vector3 GetWaterNormal()
    {
        return Vector3.up;
    }

    public static void PlaySplash(Vector3 pos, float alpha, float size)
    {
        // Only x and z of pos are kept; the effect sits at the water height.
        FXObj fx = FXManager.instance.PlayFX(FXID.Splash, new Vector3(pos.x, m_level, pos.z));
        if (fx)
        {
            fx.SetStartAlpha(alpha);
            fx.SetStartSize(size);
        }
    }

    public static void PlayRipple(Vector3 pos, float size)
    {
        FXObj fx = FXManager.instance.PlayFX(FXID.Ripple, new Vector3(pos.x, m_level, pos.z));
        if (fx)
        {
            fx.SetStartSize(size);
        }
    }

    private void Update()
    {
        float target = WaveGenerator.WaterLevelTarget;
        if (m_level == target)
        {
            return;
        }

        // Taken before the step, since afterwards the level and the target may be equal.
        bool goingUp = target > m_level;
        // At speed 0.5 and 0.02 s a frame, the level moves at most 0.01 and never past the target.
        m_level = Mathf.MoveTowards(m_level, target, m_speed * Time.deltaTime);
        Vector3 pos = transform.position;
        transform.position = new Vector3(pos.x, m_level, pos.z);
        // Later frames return early once the level is at the target, so Game hears of each arrival
        // once.
        if (m_level == target)
        {
            Game.instance.OnWaterReachedTarget(goingUp);
        }
    }
}
