/*
 * Holds the player's persisted settings and exposes them to the rest of the game. ConfigData gets
 * defaults from its constructor, Config.OnInit loads config.cfg into it through Storage, and
 * SaveConfig writes it back to the same file. Each LateUpdate registers a debug panel. The panel
 * shows system details and toggles music, vsync, frame-rate cap and the FPS display, plus raid
 * settings in dev mode, applying each change at once through AudioManager, App or FPS.
 */
using UnityEngine;
using System;

/// <summary>
/// Controls configuration data for a given player.
/// </summary>
[Serializable]
public class ConfigDataControls
{
    public int m_deviceMapping = 0;
    public int m_deviceIndex = 0;
    public int m_moveAligned;
    public int m_moveSmooth;
}

public enum FPSQuality
{
    Low,
    High,
    Max
}

[Serializable]
public class ConfigData : StorageData
{
    public FPSQuality m_fps = FPSQuality.Max;
    public bool m_vsynch = true;
    /// <summary>
    /// A level from 0 to 4 that GetMusicVolume maps to a 0..1 volume.
    /// </summary>
    public int m_musicVolume = 3;
    public ConfigDataControls[] m_controls;
    public int[] m_avatars;
    public bool m_showFps = false;
    /// <summary>
    /// The debug menu cycles this through 1, 3, 5 and 9.
    /// </summary>
    public int m_raidsCount = 1;
    /// <summary>
    /// Raid length in minutes, edited with the debug slider.
    /// </summary>
    public float m_raidTime = 4.0f;
    public bool m_counterTakedownDrop = false;

    public ConfigData()
    {
        // Slots 0 to 2 use the device index equal to their slot, mapping 0, aligned movement and
        // no smoothing; slot 3 uses device 0, mapping 3, free movement and smoothing.
        m_controls = new ConfigDataControls[4];
        for (int i = 0; i < m_controls.Length; ++i)
        {
            m_controls[i] = new ConfigDataControls();
            m_controls[i].m_deviceIndex = i < 3 ? i : 0;
            m_controls[i].m_deviceMapping = i < 3 ? 0 : 3;
            m_controls[i].m_moveAligned = i < 3 ? 1 : 0;
            m_controls[i].m_moveSmooth = i < 3 ? 0 : 1;
        }

        m_avatars = new int[4];
        // Each slot starts with the avatar matching its index, giving {0,1,2,3}; the loop bound
        // relies on both arrays having length 4.
        for (int i = 0; i < m_controls.Length; ++i)
        {
            m_avatars[i] = i;
        }
    }
}

public class Config : MonoBehaviourSingleton<Config>
{
    public ConfigData m_data;

    public const float ScreenWidth = 1920;
    public const float ScreenHeight = 1080;

    public const string HomeWWW = "www.game-home.example";
    public const string HomeURL = "http://" + HomeWWW;
    public const string AppURL = "http://" + HomeWWW;

    public string BuildName = "";

    /// <summary>
    /// Shows or hides the raid options in the debug menu.
    /// </summary>
    public static bool DevMode = false;

    /// <summary>
    /// Defaults are in place before OnInit loads the saved file over them.
    /// </summary>
    Config()
    {
        m_data = new ConfigData();
    }

    public void OnInit()
    {
        LoadConfig();
    }

    private void LoadConfig()
    {
        // SaveConfig uses the same file name, so saved settings come back on the next load.
        Storage.Load(ref m_data, "config.cfg");
    }

    public void SaveConfig()
    {
        Storage.Save(ref m_data, "config.cfg");
    }

    /// <summary>
    /// Gets music volume (0..1)
    /// </summary>
    public float GetMusicVolume()
    {
        // Each level doubles the volume of the one before it, and level 0 or any value outside
        // 1..4 gives silence; the default level 3 gives 0.4.
        switch (m_data.m_musicVolume)
        {
        case 1:
            return 0.1f;
        case 2:
            return 0.2f;
        case 3:
            return 0.4f;
        case 4:
            return 0.8f;
        }
        return 0.0f;
    }

    /// <summary>
    /// Hands OnDebugMenu to DebugMenu on every frame.
    /// </summary>
    void LateUpdate()
    {
        // Config panel:
        DebugMenu.Add(OnDebugMenu);
    }

    void OnDebugMenu()
    {
        // Debug info:
        if (DebugMenu.Group("SYSTEM"))
        {
            DebugMenu.Label("Alpha Demo v" + Application.version + " " + BuildName);
            DebugMenu.Label("FPS " + FPS.m_fps);
            DebugMenu.Label("Quality " + QualitySettings.GetQualityLevel());
            DebugMenu.Label("Resolution " + Screen.width + " x " + Screen.height);
            DebugMenu.Label(SystemInfo.operatingSystem);
            DebugMenu.Label(SystemInfo.processorType);
            DebugMenu.Label(SystemInfo.graphicsDeviceName);
            DebugMenu.Label(SystemInfo.graphicsDeviceVersion);
            DebugMenu.Label("VRAM " + SystemInfo.graphicsMemorySize);
            DebugMenu.Label("SHD " + SystemInfo.graphicsShaderLevel);
        }

        if (DebugMenu.Group("CONFIG"))
        {
            // Switch music:
            if (DebugMenu.Button("Music " + (m_data.m_musicVolume != 0 ? "ON" : "OFF")))
            {
                // Any nonzero level switches music off, and switching it on restores level 3
                // rather than the previous level; the new volume applies immediately.
                m_data.m_musicVolume = m_data.m_musicVolume != 0 ? 0 : 3;
                AudioManager.instance.SetMusicVolume(GetMusicVolume(), true);
            }

            // Switch VSynch:
            if (DebugMenu.Button("VSynch: " + (m_data.m_vsynch ? "ON" : "OFF")))
            {
                m_data.m_vsynch = !m_data.m_vsynch;
                App.instance.ApplyFpsQuality();
            }

            // Switch FPS:
            if (DebugMenu.Button("FPS: " + (m_data.m_fps == FPSQuality.Max ? "Max" : m_data.m_fps == FPSQuality.High ? "High" : "Low")))
            {
                // Cycles Low to High to Max and back to Low, then reapplies the frame-rate
                // settings.
                m_data.m_fps = m_data.m_fps == FPSQuality.Max ? FPSQuality.Low : m_data.m_fps == FPSQuality.High ? FPSQuality.Max : FPSQuality.High;
                App.instance.ApplyFpsQuality();
            }

            // Show FPS:
            if (DebugMenu.Button("Show FPS: " + (m_data.m_showFps ? "ON" : "OFF")))
            {
                m_data.m_showFps = !m_data.m_showFps;
                FPS.Show(m_data.m_showFps);
            }

            if (DevMode)
            {
                // Number of raids:
                if (DebugMenu.Button("Raids count " + m_data.m_raidsCount))
                {
                    // Cycles 1, 3, 5, 9; any other stored value resets to 1.
                    if (m_data.m_raidsCount == 1)
                    {
                        m_data.m_raidsCount = 3;
                    }
                    else if (m_data.m_raidsCount == 3)
                    {
                        m_data.m_raidsCount = 5;
                    }
                    else if (m_data.m_raidsCount == 5)
                    {
                        m_data.m_raidsCount = 9;
                    }
                    else
                    {
                        m_data.m_raidsCount = 1;
                    }
                }

                // Raid time:
                DebugMenu.Label("Raid time: " + m_data.m_raidTime + " min");
                // The value is written back on every frame the panel is open; it reaches disk only
                // through SAVE CONFIG or an application pause.
                m_data.m_raidTime = DebugMenu.Slider(m_data.m_raidTime, 1, 8, 0.1f);

                // Counter-takedown drop:
                if (DebugMenu.Button("Counter takedown drop: " + (m_data.m_counterTakedownDrop ? "YES" : "NO")))
                {
                    m_data.m_counterTakedownDrop = !m_data.m_counterTakedownDrop;
                }
            }

            // Save config:
            if (DebugMenu.Button("SAVE CONFIG"))
            {
                SaveConfig();
            }
        }
    }
}
