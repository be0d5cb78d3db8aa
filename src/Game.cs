/*
 * Central singleton that owns the four player profiles and the level progression, and sequences
 * pages, scene loading and the start and end of game and level sessions. OnInit and OnLateInit run
 * once at start: they either fast-start a level scene already open beside Main, or go to the intro
 * or the main menu. Level changes pass through the loading page and LoadScene. Its coroutine
 * unloads the current additive level scene, loads the next one, and swaps the loading camera for
 * the scene's main camera. Session hooks fan out to progression, profiles, water, items, effects
 * and analytics in a fixed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

public class Game : MonoBehaviourSingleton<Game>
{
    /// <summary>
    /// Size of the profile array and the bound of every per-player loop here, so profile indices
    /// run from 0 to 3.
    /// </summary>
    public const int PlayersCount = 4;

    public bool m_startLevelFast;
    public GameObject[] m_avatars;

    [NonSerialized] public PlayerProfile[] m_playerProfiles = new PlayerProfile[PlayersCount];
    public Progression m_progression = new Progression();
    public Camera m_gameCamera;
    public bool m_isSceneLoading;
    [NonSerialized] public bool m_playersLighting;


    public Texture m_avatarMenuCubemap;

    /// <summary>
    /// Name of the level scene currently loaded additively; when it is empty, LoadSceneAsync skips
    /// the unload step.
    /// </summary>
    string m_sceneName = string.Empty;
    string m_loadingSceneName = string.Empty;
    string m_nextPage = string.Empty;
    public SceneAccess m_sceneAccess = new SceneAccess();
    /// <summary>
    /// This is static, so the help page appears only for the first level session of the app run,
    /// even if the singleton is recreated.
    /// </summary>
    static bool m_showHelp = true;

    /// <summary>
    /// It is called once on the app's start.
    /// </summary>
    public void OnInit()
    {
        // Force disabling of work scenes
        DisableWorkScenes();

        // Init analytics
        GameAnalytics.instance.OnInit();

        // Create profiles
        for (int i = 0; i < m_playerProfiles.Length; i++)
        {
            // Each profile receives its array index through OnInit(i).
            m_playerProfiles[i] = new PlayerProfile();
            m_playerProfiles[i].OnInit(i);
        }

        // Black fade
        Fade.instance.SetFade(1);
    }

    /// <summary>
    /// It is called once on the app's start after children are initialized.
    /// </summary>
    public void OnLateInit()
    {
        // Fast start needs both the inspector flag and a level scene already loaded beside Main.
        // The flag is cleared so the fast start happens only once.
        if (m_startLevelFast && m_sceneAccess.FindLoadedLevelScene() != string.Empty)
        {
            StartLevelFast();
            m_startLevelFast = false;
        }
        else
        {
            // Unload scene for this level
            UnloadWorkScenes();

            // Start the intro
            if (!Config.DevMode)
            {
                StartIntro();
            }
            else
            {
                StartMain();
            }
        }
    }

    /// <summary>
    /// It is called once on the app's end.
    /// </summary>
    public void OnDone()
    {
        GameAnalytics.instance.OnDone();
    }


    public void DisableWorkScenes()
    {
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            // Every valid loaded scene other than Main is treated as a work scene. Its root
            // objects are deactivated, but the scene stays loaded.
            if (scene.IsValid() && scene.name != "Main" && scene.isLoaded)
            {
                GameObject[] gos = scene.GetRootGameObjects();
                foreach (GameObject go in gos)
                {
                    go.SetActive(false);
                }
            }
        }
    }

    public void UnloadWorkScenes()
    {
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            // Same work-scene test as DisableWorkScenes. Each unload is only started here and is
            // not awaited.
            if (scene.IsValid() && scene.name != "Main" && scene.isLoaded)
            {
                Debug.Log("Unload work scene " + scene.name);
                SceneManager.UnloadSceneAsync(scene.name);
            }
        }
    }

    public void StartIntro()
    {
        UIManager.instance.ChangePage("PageLogo", true, true);
    }

    // Start Main => Menu
    public void StartMain()
    {
        // The main menu goes through the loading page, with PageMain as the page and Menu as the
        // scene.
        PageLoading.Setup("PageMain", "Menu");
        UIManager.instance.ChangePage("PageLoading", true, false);
    }

    public void StartLevelFast()
    {
        // Game session
        Game.instance.OnStartGameSession();

        // Controls with (4 players) and (2 players in 2 teams)
        PageControls.ApplyCustomPlayerConfig(0, 0, 3, 0, 1);
        PageControls.ApplyCustomPlayerConfig(1, 0, 0, 1, 0);
        PageControls.ApplyAllPlayerConfigs();

        // Select player profiles and avatars
        string sceneName = m_sceneAccess.FindLoadedLevelScene();
        // The Ending scene fast-starts with all four profiles, debug treasures and a successful
        // level; any other scene uses profiles 0 and 1 only.
        bool isEnding = sceneName == "Ending";
        if (isEnding)
        {
            m_progression.m_levelSuccessful = true;
        }
        int count = isEnding ? 4 : 2;
        for (int c = 0; c < count; c++)
        {
            // Activate profile
            PlayerProfile profile = GetPlayerProfile(c);
            // Profile c gets avatar index c, so a fast start uses avatars 0 to 3 in order.
            profile.m_avatarIndex = c;
            profile.ActivatePlayer();

            // Give some treasure
            if (isEnding)
            {
                profile.GiveDebugTreasures();
            }
        }

        // Setup ending
        if (isEnding)
        {
            // Set profiles in order (keys pressed quicker)
            m_progression.ComputePlayersPlaces();

            // Ending
            PageLoading.Setup("PageEnding", string.Empty);
            UIManager.instance.ChangePage("PageLoading", false, false);
        }
        else
        {
            // Game
            PageLoading.Setup("PageGame", string.Empty);
            UIManager.instance.ChangePage("PageLoading", false, false);
        }

        // Load scene of level
        m_sceneName = sceneName;
        if (m_sceneName != string.Empty)
        {
            // Ending is run as the first level (index 0); other scenes take their index from SceneAccess.
            Game.instance.m_progression.m_level = isEnding ? 0 : m_sceneAccess.GetSceneIndexFromName(m_sceneName);
            Debug.Log("Fast started scene " + m_sceneName + " (lev=" + Game.instance.m_progression.m_level + ")");
            // OnInit switched the scene's roots off (DisableWorkScenes); they come back on for its page.
            foreach (GameObject root in SceneManager.GetSceneByName(m_sceneName).GetRootGameObjects())
            {
                root.SetActive(true);
            }
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(m_sceneName));
        }
        else
        {
            Debug.LogError("No level scene is loaded in editor to use for fast start.");
        }
    }

    public void OnStartGameSession()
    {
        Debug.Log("OnStartGameSession");

        // Notify analytics first, they need player data that are reset as following
        GameAnalytics.instance.OnStartGameSession();

        m_progression.OnStartGameSession();
        foreach (PlayerProfile profile in m_playerProfiles)
        {
            profile.OnStartGameSession();
        }
    }

    public void StartLevelSession()
    {
        // The first call in an app run goes to PageHelpContinue, and every later call goes
        // straight to PageGame. Either way, the page loads together with the progression's level
        // scene.
        string nextPage = m_showHelp ? "PageHelpContinue" : "PageGame";
        m_showHelp = false;
        string nextScene = m_progression.GetLevelName();

        PageLoading.Setup(nextPage, nextScene);
        UIManager.instance.ChangePage("PageLoading", true, false);
    }

    public void OnStartLevelSession()
    {
        Debug.Log("OnStartLevelSession");
        Debug.Log("Raid #" + (m_progression.m_raid + 1) + " on island #" + (m_progression.m_level + 1));

        // Notify analytics first, they need raid data that are reset as following
        GameAnalytics.instance.OnStartLevelSession();

        m_progression.OnStartLevelSession();
        foreach (PlayerProfile profile in m_playerProfiles)
        {
            profile.OnStartLevelSession();
        }
        Water.OnStartLevelSession();
        ItemsManager.instance.OnStartLevelSession();

        // init scene lighting
        InitSceneFX();
    }

    public void EndLevelSession(bool success)
    {
        // Stored before the Ending scene loads; GameAnalytics.OnEndLevelSession later reads it to
        // label the level as success or fail.
        m_progression.m_levelSuccessful = success;

        PageLoading.Setup("PageEnding", "Ending");
        UIManager.instance.ChangePage("PageLoading", true, false);
    }

    public void OnEndLevelSession()
    {
        Debug.Log("OnEndLevelSession");

        // Teardown mirrors OnStartLevelSession in reverse: items, water and effects first, then
        // progression, with analytics last.
        ItemsManager.instance.OnEndLevelSession();
        Water.OnEndLevelSession();
        DoneSceneFX();

        m_progression.OnEndLevelSession();

        // Notify analytics at the end in order to have everything reset
        GameAnalytics.instance.OnEndLevelSession();
    }

    public void OnEndGameSession()
    {
        Debug.Log("OnEndGameSession");
        
        foreach (PlayerProfile profile in m_playerProfiles)
        {
            profile.OnEndGameSession();
        }
        m_progression.OnEndGameSession();

        GameAnalytics.instance.OnEndGameSession();
    }

    public void QuitGameSession()
    {
        // GameAnalytics.OnEndLevelSession reads this flag to report endmode quit and to leave the
        // level out of its count.
        m_progression.m_hasQuit = true;
        UIManager.instance.ClosePage();
        PageLoading.Setup("PageMain", "Menu");
        UIManager.instance.ChangePage("PageLoading", true, false);
    }

    public void ContinueGameSession()
    {
        // Select the next level
        m_progression.m_raid++;

        // Stay on the first level
        m_progression.m_level = (m_progression.m_level + 1) % 1;

        // Start playing on the next level
        StartLevelSession();
    }

    public void FinishGameSession()
    {
        StartMain();
    }

    public void LoadScene(string sceneName)
    {
        // This stays true from this call until the last step of the coroutine.
        m_isSceneLoading = true;
        m_loadingSceneName = sceneName;
        // The coroutine is started by its method name, so renaming LoadSceneAsync requires
        // changing this string too.
        StartCoroutine("LoadSceneAsync");
    }

    IEnumerator LoadSceneAsync()
    {
        // Time.time is game time, so the measured load time follows the time scale.
        float time = Time.time;

        // Disable main camera
        GameObject go = m_sceneAccess.Find("MainCamera");
        // MainCamera may be missing, but LoadingCamera is used below without a null check and must
        // exist.
        if (go)
        {
            go.SetActive(false);
        }
        m_gameCamera = null;
        // Release the camera manager, so the next scene is seen from its own camera until a pose is set again.
        CameraManager.instance.m_active = false;
        CameraManager.instance.m_isBlending = false;

        // Force screen to pitch black using loading camera
        go = m_sceneAccess.Find("LoadingCamera");
        go.GetComponent<AudioListener>().enabled = true;
        go.SetActive(true);

        // Unload previous level
        if (m_sceneName != string.Empty)
        {
            OnSceneUnloadBegins();
            AsyncOperation async = SceneManager.UnloadSceneAsync(m_sceneName);
            // Yielding the AsyncOperation waits until the unload finishes, so the old and new
            // level scenes are never loaded together here.
            yield return async;
            Debug.Log("Scene " + m_sceneName + " unloaded.");
            m_sceneName = string.Empty;
        }

        // Load new level scene
        if (m_loadingSceneName != string.Empty)
        {
            // Additive loading keeps Main loaded. Making the new scene active means GameObjects
            // created afterwards, such as the FX parent, are placed in it.
            AsyncOperation async = SceneManager.LoadSceneAsync(m_loadingSceneName, LoadSceneMode.Additive);
            yield return async;
            m_sceneName = m_loadingSceneName;
            Debug.Log("Scene " + m_sceneName + " loaded.");

            Scene newScene = SceneManager.GetSceneByName(m_loadingSceneName);
            SceneManager.SetActiveScene(newScene);
            OnSceneLoadEnds();
        }

        // Re-enable the following cameras, it happens after other objects are initialized
        go = m_sceneAccess.Find("LoadingCamera");
        go.SetActive(false);
        go = m_sceneAccess.Find("MainCamera");
        if (go)
        {
            go.SetActive(true);

            // Cache the camera
            m_gameCamera = go.GetComponent<Camera>();
        }

        // Print loading time in console
        float loadingTime = Time.time - time;
        // Kept in whole seconds for GameAnalytics, which sends it with the next LevelSession
        // event.
        GameAnalytics.instance.m_loadTime = Mathf.RoundToInt(loadingTime);
        Debug.Log("scene loaded in " + loadingTime.ToString("0.##") + " sec.");

        m_isSceneLoading = false;
    }

    void OnSceneUnloadBegins()
    {
        m_sceneAccess.Clear();
    }

    void OnSceneLoadEnds()
    {
        if (m_nextPage != string.Empty)
        {
            UIManager.instance.ChangePage(m_nextPage, true, true);
        }
    }

    void InitSceneFX()
    {
        // Particles FX
        GameObject go = new GameObject();
        // A new empty object is created each level session, in whichever scene is active at that
        // moment.
        go.name = "FX";
        FXManager.instance.m_fxParent = go.transform;
    }

    void DoneSceneFX()
    {
        // Reset parents: effects still playing go back to their pools before the scene takes them.
        foreach (FXObj fx in FXManager.instance.m_fxParent.GetComponentsInChildren<FXObj>(true))
        {
            fx.DestroyFX();
        }
        FXManager.instance.m_fxParent = null;

        // Voices
        AudioManager.instance.StopAllVoices();
    }
    
    public void OnWaterReachedTarget(bool goingUp)
    {
    }

    public void OnVisitWebsite()
    {
        Application.OpenURL("http://www.game-site.example");
    }

    public int GetAvatarsCount()
    {
        // Because avatar 0 is excluded, an array of 16 avatars reports 15.
        return m_avatars.Length - 1; // Avatar 0 is the default one in game level
    }

    /// <summary>
    /// idx must be between 0 and PlayersCount - 1.
    /// </summary>
    public PlayerProfile GetPlayerProfile(int idx)
    {
        return m_playerProfiles[idx];
    }

    public bool IsPlayerActive(int idx)
    {
        return m_playerProfiles[idx].m_active;
    }

    public Player GetPlayer(int idx)
    {
        return m_playerProfiles[idx].m_player;
    }

    public int GetActivePlayersCount()
    {
        int activePlayers = 0;
        for (int i = 0; i < Game.PlayersCount; i++)
        {
            if (IsPlayerActive(i))
            {
                activePlayers++;
            }
        }
        return activePlayers;
    }

    public List<int> GetActivePlayersList()
    {
        List<int> players = new List<int>();
        for (int i = 0; i < Game.PlayersCount; i++)
        {
            if (IsPlayerActive(i))
            {
                players.Add(i);
            }
        }
        return players;
    }

    public List<int> GetActivePlayersSortedList()
    {
        List<int> players = new List<int>();
        for (int i = 0; i < Game.PlayersCount; i++)
        {
            if (IsPlayerActive(i))
            {
                players.Add(i);
            }
        }
        // Sorted by ascending m_place, so the lowest place value comes first.
        players.Sort(delegate (int x, int y)
        {
            return m_playerProfiles[x].m_place < m_playerProfiles[y].m_place ? -1 : 1;
        });
        return players;
    }

    public List<int> GetActivePlayersSortedByTreasureList()
    {
        List<int> players = new List<int>();
        for (int i = 0; i < Game.PlayersCount; i++)
        {
            if (IsPlayerActive(i))
            {
                players.Add(i);
            }
        }
        // Sorted by ascending treasure score, so the player with the least treasure comes first
        // and the richest comes last.
        players.Sort(delegate (int x, int y)
        {
            return m_playerProfiles[x].GetTreasureScore() < m_playerProfiles[y].GetTreasureScore() ? -1 : 1;
        });
        return players;
    }

    public void HideAllPlayers()
    {
        foreach(PlayerProfile profile in m_playerProfiles)
        {
            if (profile.m_player)
            {
                profile.m_player.Hide();
            }
        }
    }

    public void SpawnPlayers(Transform spawnRoot, bool play)
    {
        for (int i = 0; i < Game.PlayersCount; i++)
        {
            if (m_playerProfiles[i].m_active)
            {
                // Active profile i spawns at child i of spawnRoot, so the root needs a child at
                // every active index.
                m_playerProfiles[i].SpawnPlayer(spawnRoot.GetChild(i), play, false);
            }
        }
    }

    public void DespawnPlayers()
    {
        for (int i = 0; i < Game.PlayersCount; i++)
        {
            if (m_playerProfiles[i].m_active)
            {
                m_playerProfiles[i].DespawnPlayer();
            }
        }
    }

    // Update the actions states of the players human inputs
    public void UpdatePlayersInput()
    {
        foreach (PlayerProfile profile in m_playerProfiles)
        {
            // Channels are indexed by the profile's m_id. Unassigned channels keep their previous
            // action states.
            PlayerInputChannel channel = InputPlayers.instance.m_channels[profile.m_id];
            if (channel.IsAssigned())
            {
                channel.UpdateActionsStates();
            }
        }
    }

    // Update all players in this frame
    public void UpdatePlayers()
    {
		// Each active player runs PreUpdate, UpdateInPlay and PostUpdate in full before the next
		// player starts, in index order.
		for (int i=0;i<Game.PlayersCount;i++)
		{
			if (IsPlayerActive(i))
			{
                GetPlayer(i).PreUpdate();
                GetPlayer(i).UpdateInPlay();
                GetPlayer(i).PostUpdate();
			}
		}
    }

    // Debug Menu //////////////////////////////////////////////////////////

    void LateUpdate()
    {
        // The debug menu callback is registered again on every frame.
        DebugMenu.Add(OnDebugMenu);
    }

    void OnDebugMenu()
    {
        if (DebugMenu.Group("GAME"))
        {
            if (DebugMenu.Button("Water meter  " + (WaterMeter.instance.IsActive() ? "ON" : "OFF")))
            {
                WaterMeter.instance.SetActive(!WaterMeter.instance.IsActive());
            }

            if (Config.DevMode)
            {
                DebugMenu.Label("Level " + (m_progression.m_level + 1));
                // The slider edits the zero-based level from 0 to 9, while the label above shows
                // it one-based.
                m_progression.m_level = Mathf.RoundToInt(DebugMenu.Slider(m_progression.m_level, 0, 9, 1));

                if (DebugMenu.Button("Finish with success"))
                {
                    PageGame.instance.OnArkFinished();
                }

                if (DebugMenu.Button("Finish with failure"))
                {
                    PageGame.instance.OnBigWaveFinished();
                }

                if (DebugMenu.Button("Force big wave"))
                {
                    WaveGenerator.m_forceEndFast = true;
                }

                if (DebugMenu.Button("Waves " + (WaveGenerator.m_enabled ? "ON" : "OFF")))
                {
                    WaveGenerator.m_enabled = !WaveGenerator.m_enabled;
                }

                if (DebugMenu.Button("Debug camera " + (PageGame.instance.m_debugCameraOn ? "ON" : "OFF")))
                {
                    PageGame.instance.m_debugCameraOn = !PageGame.instance.m_debugCameraOn;
                }

                DebugMenu.Label("Waves forced level");
                // Slider from -6 to 6 in steps of 0.2.
                WaveGenerator.m_forcedLevel = DebugMenu.Slider(WaveGenerator.m_forcedLevel, -6, 6, 0.2f);
            }
        }
    }

}
