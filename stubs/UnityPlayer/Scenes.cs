// Stand-in of the Unity player: builds the scenes that the scripts look up, with the components and values a designer would set.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public static class Scenes
{
    public static void Register()
    {
        // Unity loads each scene from a built scene file. Here each scene name is tied to a method
        // that makes its objects in code.
        PlayerLoop.RegisterScene("Main", BuildMain);
        PlayerLoop.RegisterScene("Menu", BuildMenu);
        PlayerLoop.RegisterScene("Level1", BuildLevel);
        PlayerLoop.RegisterScene("Ending", BuildEnding);
    }

    static GameObject Make(string name, Transform parent = null, Vector3 position = default(Vector3))
    {
        GameObject go = new GameObject(name);
        if (parent)
        {
            go.transform.SetParent(parent, false);
        }
        go.transform.localPosition = position;
        return go;
    }

    static T Make<T>(string name, Transform parent = null, Vector3 position = default(Vector3)) where T : Component
    {
        return Make(name, parent, position).AddComponent<T>();
    }

    static BoxCollider Box(string name, Vector3 position, Vector3 size, bool trigger = false, Transform parent = null)
    {
        BoxCollider box = Make<BoxCollider>(name, parent, position);
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    static Camera MakeCamera(string name, Vector3 position, Vector3 angles, Transform parent = null)
    {
        Camera camera = Make<Camera>(name, parent, position);
        camera.transform.rotation = Quaternion.Euler(angles);
        camera.fieldOfView = 60.0f;
        return camera;
    }

    static GameObject MainCamera(Vector3 position, Vector3 angles)
    {
        Camera camera = MakeCamera("MainCamera", position, angles);
        camera.tag = "MainCamera";
        camera.gameObject.AddComponent<AudioListener>();
        return camera.gameObject;
    }

    static AudioClip Clip(string name, float seconds)
    {
        // Unity has no public AudioClip constructor and makes clips with AudioClip.Create or as
        // assets. This stub's clip carries only a name and a length.
        return new AudioClip(name, seconds);
    }

    static NavigatorAction Nav(MenuAction action, NavigatorCommand command = NavigatorCommand.None, string param = "", params UnityAction[] listeners)
    {
        NavigatorAction nav = new NavigatorAction { m_menuAction = action, m_command = command, m_param = param, m_event = new UnityEvent() };
        foreach (UnityAction listener in listeners)
        {
            nav.m_event.AddListener(listener);
        }
        return nav;
    }

    static T Page<T>(string name, Transform ui, params NavigatorAction[] actions) where T : PageBase
    {
        T page = Make<T>(name, ui);
        page.gameObject.AddComponent<RectTransform>();
        page.m_navigatorActions = actions;
        return page;
    }

    static T UI<T>(string name, Transform parent) where T : Component
    {
        GameObject go = Make(name, parent);
        go.AddComponent<RectTransform>();
        return go.AddComponent<T>();
    }

    static GameObject Avatar(Transform holder, int index)
    {
        GameObject avatar = Make("Avatar" + index, holder);
        avatar.AddComponent<Rigidbody>();
        CapsuleCollider capsule = avatar.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0.0f, 0.9f, 0.0f);
        capsule.radius = Player.ColliderRadius;
        capsule.height = 1.8f;
        SphereCollider sphere = avatar.AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        sphere.center = new Vector3(0.0f, 0.3f, 0.0f);
        sphere.radius = 0.4f;
        avatar.AddComponent<Animator>();
        avatar.AddComponent<GFCharacterSoldier>();
        avatar.AddComponent<Player>();
        GameObject model = Make("Model", avatar.transform);
        model.AddComponent<SkinnedMeshRenderer>();
        Make("Spine", model.transform, new Vector3(0.0f, 1.2f, 0.0f));
        return avatar;
    }

    static GameObject ItemPrefab(Transform holder, ItemType type)
    {
        GameObject go = Make("Item" + type, holder);
        go.tag = "Item";
        go.AddComponent<Item>().m_type = type;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(0.6f, 0.6f, 0.6f);
        go.AddComponent<SphereCollider>().enabled = false;
        return go;
    }

    static FXObj FXPrefab(Transform holder, string name)
    {
        GameObject go = Make(name, holder);
        go.AddComponent<ParticleSystem>();
        return go.AddComponent<FXObj>();
    }

    static void BuildMain()
    {
        Transform prefabs = Make("Prefabs").transform;
        // Unity keeps prefabs as assets outside any scene. Here they are objects in Main, placed
        // under this inactive holder.
        prefabs.gameObject.SetActive(false);

        Make<Config>("Config");

        GameObject audio = Make("AudioManager");
        audio.AddComponent<AudioSource>();
        AudioManager audioManager = audio.AddComponent<AudioManager>();
        audioManager.m_soundProtos = Enum.GetValues(typeof(SoundID)).Cast<SoundID>().Where(id => id != SoundID.None)
            .Select(id => new SoundProto { m_instancesCountMax = 2, m_clip = new[] { Clip(id.ToString(), 1.0f) } }).ToArray();
        audioManager.m_musicProtos = new[] { new MusicProto { m_clip = Clip("Music", 30.0f) } };

        Make<FXManager>("FXManager").m_fxProtos = Enum.GetValues(typeof(FXID)).Cast<FXID>()
            .Select(id => new FXObjProto { m_prefabFX = FXPrefab(prefabs, id.ToString()), m_poolSizeMin = 1, m_poolSizeMax = 4 }).ToArray();

        ModManager modManager = Make<ModManager>("ModManager");
        modManager.m_mods = new[] { Make<ModBase>("Mod", modManager.transform) };

        Make<InputMenus>("InputMenus");
        Make<InputPlayers>("InputPlayers").m_mappings = new[]
        {
            Mapping("Full", InputDevice.Joystick, 3, "StickLX", "StickLY", "ButtonA", "ButtonB"),
            Mapping("Left", InputDevice.Joystick, 1, "StickLX", "StickLY", "ButtonLB", "ButtonLT"),
            Mapping("Right", InputDevice.Joystick, 2, "StickRX", "StickRY", "ButtonRB", "ButtonRT"),
            Mapping("Keyboard", InputDevice.Keyboard, 3, "KeysH", "KeysV", "KeysAction1", "KeysAction2"),
            Mapping("KeyboardLeft", InputDevice.Keyboard, 1, "KeysLeftH", "KeysLeftV", "KeysLeftAction1", "KeysLeftAction2"),
            Mapping("KeyboardRight", InputDevice.Keyboard, 2, "KeysRightH", "KeysRightV", "KeysRightAction1", "KeysRightAction2"),
        };
        Make<InputTouch>("InputTouch");

        Game game = Make<Game>("Game");
        game.m_avatars = Enumerable.Range(0, 6).Select(i => Avatar(prefabs, i)).ToArray();
        Make<GameAnalytics>("GameAnalytics");
        Make<ItemsManager>("ItemsManager").m_itemPrefabs = Enumerable.Range(0, (int)ItemType.Max)
            .Select(i => i < (int)ItemType.Wood ? null : ItemPrefab(prefabs, (ItemType)i)).ToArray();
        Make<CurvesConfig>("CurvesConfig");
        Make<CameraManager>("CameraManager");
        Make<DebugMenu>("DebugMenu");
        Make<ScreenShot>("ScreenShot").m_filePath = Application.persistentDataPath;
        UI<Image>("Fade", null).gameObject.AddComponent<Fade>();
        Image fpsBack = UI<Image>("FPSBack", null);
        UI<Text>("FPS", fpsBack.transform).gameObject.AddComponent<FPS>();
        // Tagged as the main camera, so it is the one the camera manager moves while a scene loads.
        Camera loading = MakeCamera("LoadingCamera", Vector3.zero, Vector3.zero);
        loading.tag = "MainCamera";
        loading.gameObject.AddComponent<AudioListener>().enabled = false;
        loading.gameObject.SetActive(false);

        BuildUI(Make<UIManager>("UIManager").transform, game);

        Make<App>("App");
    }

    static PlayerActionMapping Mapping(string name, InputDevice device, int usage, params string[] keys)
    {
        return new PlayerActionMapping { m_name = name, m_device = device, m_deviceUsage = usage, m_keys = keys };
    }

    static void BuildUI(Transform ui, Game game)
    {
        Page<PageSplash>("PageLogo", ui);
        Page<PageMenu>("PageMain", ui,
            Nav(MenuAction.A, NavigatorCommand.None, "", game.OnStartGameSession, game.StartLevelSession),
            Nav(MenuAction.X, NavigatorCommand.ChangePage, "PageControls"));

        PageControls controls = Page<PageControls>("PageControls", ui);
        controls.m_navigatorActions = new[]
        {
            Nav(MenuAction.Left, NavigatorCommand.None, "", controls.OnSelectLeft),
            Nav(MenuAction.Right, NavigatorCommand.None, "", controls.OnSelectRight),
            Nav(MenuAction.Up, NavigatorCommand.None, "", controls.OnSelectUp),
            Nav(MenuAction.Down, NavigatorCommand.None, "", controls.OnSelectDown),
            Nav(MenuAction.A, NavigatorCommand.None, "", controls.OnAction),
            Nav(MenuAction.X, NavigatorCommand.None, "", controls.OnDetectControl),
            Nav(MenuAction.B, NavigatorCommand.None, "", controls.OnBack),
        };
        controls.m_deviceSprites = Enumerable.Range(0, PlayerActionMappingId.Count).Select(i => Resources.Load<Sprite>("Devices/device_" + i)).ToArray();
        for (int i = 1; i <= 4; i++)
        {
            Transform panel = UI<Image>("PlayerControls" + i, controls.transform).transform;
            UI<Image>("Background", panel);
            UI<Image>("BackgroundFocus", panel);
            UI<Image>("Device", panel);
            UI<Text>("Text", panel);
            UI<Text>("Disconnected", panel).text = "disconnected";
            UI<Image>("Photo", panel);
            UI<Image>("Selection", panel).GetComponent<RectTransform>().sizeDelta = new Vector2(200.0f, 30.0f);
        }

        Page<PageDetectControl>("PageDetectControl", ui);
        Page<PageLoading>("PageLoading", ui);
        Page<PageBase>("PageHelpContinue", ui, Nav(MenuAction.A, NavigatorCommand.ChangePage, "PageGame"));

        PageGame pageGame = Page<PageGame>("PageGame", ui, Nav(MenuAction.Start, NavigatorCommand.OpenPage, "PagePause"));
        pageGame.gameObject.AddComponent<CameraBehavior>();
        RectTransform meter = UI<RectTransform>("WaterMeter", pageGame.transform);
        meter.sizeDelta = new Vector2(100.0f, 434.0f);
        meter.gameObject.AddComponent<Shaker>();
        foreach (string part in new[] { "OilGreen", "OilFoam", "WaterBlue", "WaterGreen", "WaterFoam" })
        {
            Image image = UI<Image>("WaterMeter" + part, meter);
            image.material = new Material(part);
            image.GetComponent<RectTransform>().sizeDelta = new Vector2(100.0f, 30.0f);
        }
        for (int i = 0; i < 4; i++)
        {
            UI<Image>("WaterMeterLight" + i, meter);
        }
        meter.gameObject.AddComponent<WaterMeter>();

        Page<PagePause>("PagePause", ui,
            Nav(MenuAction.Start, NavigatorCommand.ClosePage),
            Nav(MenuAction.X, NavigatorCommand.None, "", game.QuitGameSession));

        PageEnding ending = Page<PageEnding>("PageEnding", ui);
        ending.m_navigatorActions = new[] { Nav(MenuAction.A, NavigatorCommand.None, "", ending.OnContinue), Nav(MenuAction.B, NavigatorCommand.None, "", ending.OnContinue) };
        Transform bar = UI<Animation>("Bar", ending.transform).transform;
        for (int i = 1; i <= 4; i++)
        {
            Transform score = UI<Image>("Score" + i, bar).transform;
            UI<TextMeshProUGUI>("Counter", score).gameObject.AddComponent<UICounter>();
            Transform badge = UI<Image>("Badge", score).transform;
            UI<TextMeshProUGUI>("Title", badge);
            UI<TextMeshProUGUI>("Value", badge);
        }
        UI<Text>("GameOver", ending.transform).text = "GAME OVER";
        UI<Text>("GameFinished", ending.transform).text = "GAME FINISHED";

        PageMessage message = Page<PageMessage>("PageMessage", ui, Nav(MenuAction.A, NavigatorCommand.ClosePage));
        message.gameObject.AddComponent<Shaker>();
        UI<Text>("Text", message.transform);
        UI<Image>("ButtonContinue", message.transform);
    }

    static void BuildMenu()
    {
        Make("SubsceneMain");
        Make("SubsceneAvatars");
        UI<Text>("Alpha", null);
        Make("FogMain");
        Make("FogAvatars");
        MainCamera(new Vector3(0.0f, 2.0f, -8.0f), Vector3.zero);
    }

    static void BuildLevel()
    {
        Make<LevelConfig>("Setup");

        Ark ark = Box("Ark", new Vector3(0.0f, 1.0f, 8.0f), new Vector3(4.0f, 2.0f, 4.0f), true).gameObject.AddComponent<Ark>();
        ark.tag = "Ark";
        ark.m_model = Make("ArkModel", ark.transform).transform;

        Transform players = Make("PlayerSpawners").transform;
        // Four on the ground and two on the deck, where the drowned respawn while the sea covers the ground.
        for (int i = 0; i < 6; i++)
        {
            Make("PlayerSpawner" + (i + 1), players, i < 4 ? new Vector3(-3.0f + i * 2.0f, 0.0f, 0.0f) : new Vector3(i * 8.0f - 36.0f, 2.0f, -13.0f));
        }

        // Spawners on the ground and on a raised deck, so the rising sea reaches them in turn.
        Transform items = Make("ItemSpawners").transform;
        for (int i = 0; i < 30; i++)
        {
            Vector3 position = i < 24 ? new Vector3(-10.0f + (i % 6) * 4.0f, 0.0f, -8.0f + (i / 6) * 4.0f) : new Vector3(-10.0f + (i % 6) * 4.0f, 2.0f, -14.0f);
            Make<ItemSpawner>("ItemSpawner" + i, items, position);
        }

        Box("Ground", new Vector3(0.0f, -0.5f, 0.0f), new Vector3(40.0f, 1.0f, 40.0f));
        Box("Deck", new Vector3(0.0f, 1.0f, -14.0f), new Vector3(24.0f, 2.0f, 4.0f));
        // Against the deck's front and facing it: a climber rests on the front and hops onto the deck at its top.
        BoxCollider stairs = Box("Stairs", new Vector3(0.0f, 1.0f, -12.0f), new Vector3(1.0f, 1.0f, 1.0f), true);
        stairs.tag = "Stairs";
        stairs.transform.rotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
        stairs.transform.localScale = new Vector3(1.0f, 2.0f, 1.0f);

        // Over the raid the sea rises from under the ground's top to cover it 1.5 deep (up to 1.8 on a
        // wave), past the players' noses (1.05) and the ground's spawners; the deck (y 2) stays dry until the big wave.
        Make<Water>("Water", null, new Vector3(0.0f, -1.0f, 0.0f));
        Make<WaveGenerator>("WaveGenerator").m_raidRise = 2.5f;
        MainCamera(new Vector3(0.0f, 12.0f, -12.0f), new Vector3(45.0f, 0.0f, 0.0f));
        // The fly-through's start pose; its first child camera gives the end pose. Only its poses are read.
        Camera debugCamera = MakeCamera("DebugCamera", new Vector3(0.0f, 20.0f, -30.0f), new Vector3(30.0f, 0.0f, 0.0f));
        Camera debugCameraEnd = MakeCamera("DebugCameraEnd", Vector3.zero, new Vector3(15.0f, 0.0f, 0.0f), debugCamera.transform);
        debugCameraEnd.transform.position = new Vector3(0.0f, 4.0f, -8.0f);
        debugCameraEnd.fieldOfView = 40.0f;
        debugCamera.gameObject.SetActive(false);
    }

    static void BuildEnding()
    {
        Transform spawners = Make("PlayerSpawners").transform;
        for (int i = 1; i <= 4; i++)
        {
            Transform spawner = Make("PlayerSpawner" + i, spawners, new Vector3(-3.0f + i * 1.5f, 0.0f, 0.0f)).transform;
            Make("Player", spawner);
            Make<ParticleSystem>("FX", spawner);
        }
        for (int i = 1; i <= 4; i++)
        {
            EndChest chest = Make<EndChest>("Chest" + i, spawners, new Vector3(-3.0f + i * 1.5f, 0.0f, 1.0f));
            Make("Lid", Make("Model", chest.transform).transform, new Vector3(0.0f, 0.5f, -0.25f));
            Box("Bottom", new Vector3(0.0f, 0.05f, 0.0f), new Vector3(0.6f, 0.1f, 0.6f), false, chest.transform);
        }

        foreach (string name in new[] { "SunkenPole", "ArkModel", "Horizon", "HorizonGameOver", "WaterMenu" })
        {
            Make(name);
        }
        MakeCamera("CameraSuccess", new Vector3(0.0f, 3.0f, -6.0f), new Vector3(15.0f, 0.0f, 0.0f));
        MakeCamera("CameraGameOver", new Vector3(0.0f, 2.0f, -10.0f), new Vector3(5.0f, 0.0f, 0.0f));
        for (int i = 1; i <= 4; i++)
        {
            Make("HorizonFocus" + i);
            Make("WaterFocus" + i);
            MakeCamera("CameraFocus" + i, new Vector3(-3.0f + i * 1.5f, 2.0f, -3.0f), new Vector3(15.0f, 0.0f, 0.0f));
            Transform focus = Make("PlayersFocus" + i).transform;
            for (int j = 1; j <= 4; j++)
            {
                Make("PlayerSpawn" + j, focus, new Vector3(-3.0f + j * 1.5f, 0.0f, i));
                Make("Chest" + j, focus, new Vector3(-3.0f + j * 1.5f, 0.0f, i + 1.0f));
            }
        }

        MainCamera(new Vector3(0.0f, 3.0f, -6.0f), new Vector3(15.0f, 0.0f, 0.0f)).AddComponent<WaterFloater>().enabled = false;
    }
}
