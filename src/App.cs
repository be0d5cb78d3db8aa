/*
 * Runs the application's startup and per-frame loop. Awake loads the config, applies the
 * frame-rate settings and initializes the singleton managers in a fixed order, and Start hands off
 * to the game's late initialization. Update then ticks input, UI, mods, camera and audio each
 * frame. Pausing the application saves the config, and Update does no work until the application
 * resumes.
 */
using UnityEngine;
using System;

public class App : MonoBehaviourSingleton<App>
{
    [NonSerialized]
    public bool m_appPaused = false;

    public App()
    {
    }

    private void Awake()
    {
        // Initialize managers:
        Config.instance.OnInit();

        // Runs after Config.OnInit so that the loaded frame-rate and vsync choices are used
        // instead of the ConfigData defaults.
        ApplyFpsQuality();

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
        }

        // The input singletons are checked before use, while the later managers are called without
        // a check.
        if (InputTouch.instance)
        {
            InputTouch.instance.OnInit();
        }
        if (InputMenus.instance)
        {
            InputMenus.instance.OnInit();
        }
        AudioManager.instance.OnInit();
        FXManager.instance.OnInit();
        ModManager.instance.OnInit();
        UIManager.instance.OnInit();
        Game.instance.OnInit();
    }

    public void ApplyFpsQuality()
    {
        // There is no default case, so a value outside the enum leaves the previous target frame
        // rate in place.
        switch (Config.instance.m_data.m_fps)
        {
        case FPSQuality.Low:
            Application.targetFrameRate = 30;
            break;
        case FPSQuality.High:
            Application.targetFrameRate = 60;
            break;
        case FPSQuality.Max:
            Application.targetFrameRate = 1000;
            break;
        }
        // With vSyncCount 1 Unity follows the display refresh and ignores targetFrameRate, so the
        // Max setting of 1000 only matters with vsync off.
        QualitySettings.vSyncCount = Config.instance.m_data.m_vsynch ? 1 : 0;
        QualitySettings.antiAliasing = 0;
    }

    private void Start()
    {
        Game.instance.OnLateInit();
    }

    private void OnApplicationPause(bool paused)
    {
        m_appPaused = paused;
        if (paused)
        {
            Config.instance.SaveConfig();

            SaveGame(0);
        }
    }

    private void OnApplicationQuit()
    {
        Game.instance.OnDone();
    }

    private void SaveGame(int slot)
    {
    }

    private void Update()
    {
        // Set from OnApplicationPause; while true, no manager is updated.
        if (m_appPaused) return;

        if (InputTouch.instance)
        {
            InputTouch.instance.OnUpdate();
        }
        if (InputMenus.instance)
        {
            InputMenus.instance.OnUpdate();
        }

        // Don't update UI while fading.
        if (!Fade.instance.IsFading())
        {
            // ModManager updates only on frames where UIManager.OnUpdate returns true, and neither
            // runs during a fade; camera and audio update regardless.
            if (UIManager.instance.OnUpdate())
            {
                ModManager.instance.OnUpdate();
            }
        }

        CameraManager.instance.OnUpdate();

        AudioManager.instance.OnUpdate();
    }

    public void Command(string cmd)
    {
    }

    public void OnBeginTouch(GameTouch touch)
    {
    }
}
