using UnityEngine;

/// <summary>
/// Sets the level the sea heads for. While a level runs it rises in waves with the raid clock;
/// when the time is up, or a big wave is forced, the big wave lifts it to the top and the level
/// ends once the sea is there.
/// </summary>
public class WaveGenerator : MonoBehaviour
{
    public static bool m_enabled = true;
    /// <summary>
    /// The level the sea is held at while the waves are off.
    /// </summary>
    public static float m_forcedLevel = 0.0f;
    public static bool m_forceEndFast = false;

    /// <summary>
    /// How high the sea rises over the raid, above its start level.
    /// </summary>
    public float m_raidRise = 4.0f;
    public int m_wavesCount = 6;
    public float m_waveHeight = 0.5f;
    public float m_bigWaveLevel = 5.0f;

    private static float m_target = 0.0f;
    private static float m_startLevel = 0.0f;
    private static bool m_running = false;
    private static bool m_bigWave = false;

    public static float WaterLevelTarget
    {
        get { return m_target; }
    }

    public static bool WaterGoingUp
    {
        get { return m_target > Water.GetWaterLevel(); }
    }

    public static void OnStartLevelSession()
    {
        m_startLevel = Water.GetWaterLevel();
        m_target = m_startLevel;
        m_forceEndFast = false;
        m_bigWave = false;
        m_running = true;
    }

    public static void OnEndLevelSession()
    {
        m_running = false;
    }

    private void Update()
    {
        if (!m_running)
        {
            return;
        }

        float factor = Game.instance.m_progression.GetLevelTimeFactor();
        if (m_bigWave)
        {
            if (Water.GetWaterLevel() >= m_bigWaveLevel)
            {
                m_running = false;
                PageGame.instance.OnBigWaveFinished();
            }
        }
        else if (factor >= 1.0f || m_forceEndFast)
        {
            m_bigWave = true;
            m_target = m_bigWaveLevel;
        }
        else if (!m_enabled)
        {
            m_target = m_forcedLevel;
        }
        else
        {
            // Each wave swells and falls back over its share of the raid, on a rising tide.
            float wave = Mathf.Abs(Mathf.Sin(factor * m_wavesCount * Mathf.PI));
            m_target = m_startLevel + m_raidRise * factor + m_waveHeight * wave;
        }
    }
}
