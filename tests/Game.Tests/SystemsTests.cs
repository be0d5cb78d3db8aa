/*
 * Drives the running game's managers through GameTest's Run commands and checks audio voices and
 * music, the effect pool, camera blends, analytics events, mods, pointer input, the form-posting
 * Messenger and cinematic keys. Each wait step advances frames, and the tests read 60 of them as
 * one second, so a one-second blend is half done after 30. Most tests start from ToMenu or
 * ToLevel, then set manager fields or call methods directly before letting frames pass. The
 * Messenger test runs a local HttpListener and captures console output to see what was logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class SystemsTests : GameTest
{
    /// <summary>
    /// Mod that counts its OnUpdate calls, so a test can tell in which frames ModManager updated
    /// it.
    /// </summary>
    public class CountingMod : ModBase
    {
        public int m_updates;

        public override void OnUpdate()
        {
            m_updates++;
        }
    }

    /// <summary>
    /// Data of the newest analytics event with this name; Last throws if none was sent, which fails
    /// the test.
    /// </summary>
    static Dictionary<string, object> LastEvent(string name)
    {
        return UnityEngine.Analytics.Analytics.Events.Last(e => e.Name == name).Data;
    }

    [Fact]
    public void SoundsTakeFreeVoicesUpToTheirCapAndFreeThemWhenTheClipEnds()
    {
        ToMenu();
        AudioManager audio = AudioManager.instance;
        // Coin has room for two voices at once: two plays get distinct indices, the third gets -1,
        // while Drop still gets a voice of its own.
        int first = audio.PlaySound(SoundID.Coin);
        int second = audio.PlaySound(SoundID.Coin);
        Assert.True(first >= 0 && second >= 0 && first != second);
        Assert.Equal(-1, audio.PlaySound(SoundID.Coin));
        Assert.True(audio.PlaySound(SoundID.Drop) >= 0);

        // Stopping a voice twice frees one place only.
        audio.StopVoice(first);
        audio.StopVoice(first);
        Assert.True(audio.PlaySound(SoundID.Coin) >= 0);
        Assert.Equal(-1, audio.PlaySound(SoundID.Coin));

        // The pan has a 1.5-unit dead zone and is full at 5 units to the side.
        Transform camera = Camera.main.transform;
        // Pan worked out: 3.25 units right is 1.75 past the 1.5 dead zone, out of the 3.5 between
        // 1.5 and 5, giving 0.5; one unit left is inside the dead zone, giving 0.
        int right = audio.PlaySound2D(SoundID.Pick, camera.position + camera.right * 3.25f);
        int left = audio.PlaySound2D(SoundID.Pick, camera.position - camera.right);
        Assert.Equal(0.5f, audio.transform.GetChild(right).GetComponent<AudioSource>().panStereo, 3);
        Assert.Equal(0.0f, audio.transform.GetChild(left).GetComponent<AudioSource>().panStereo, 3);

        // Both coins are still playing after 30 frames and done after 65, which frees both voices
        // again.
        Run("wait 30");
        Assert.True(audio.IsSoundPlaying(SoundID.Coin));
        Run("wait 35");
        Assert.False(audio.IsSoundPlaying(SoundID.Coin));
        Assert.False(audio.IsVoicePlaying(second));
        Assert.True(audio.PlaySound(SoundID.Coin) >= 0);
        Assert.True(audio.PlaySound(SoundID.Coin) >= 0);
    }

    [Fact]
    public void QueuedMusicFadesOutTheOldTrackThenPlaysAndEndsOrLoops()
    {
        ToMenu();
        AudioManager audio = AudioManager.instance;
        AudioSource music = audio.GetComponent<AudioSource>();
        float volume = music.volume;
        // Swapping in a one-second clip lets the queued track end within the test.
        audio.m_musicProtos[0].m_clip = new AudioClip("Short", 1.0f);

        audio.PlayMusic(MusicID.Default, false);
        // After 15 frames the old track is still on at half volume while it fades out; by frame 35
        // the new clip plays at the full volume read before.
        Run("wait 15");
        Assert.Equal("Music", music.clip.name);
        Assert.Equal(volume * 0.5f, music.volume, 3);
        Run("wait 20");
        Assert.Equal("Short", music.clip.name);
        Assert.True(music.isPlaying);
        Assert.Equal(volume, music.volume, 3);
        // 70 more frames outlast the one-second clip, and without looping nothing follows it.
        Run("wait 70");
        Assert.False(music.isPlaying);
        Assert.False(audio.IsPlayingMusic());

        // With nothing playing there is no fade; a looped queue starts again at its end.
        audio.PlayMusic(MusicID.Default, true);
        Run("wait 1");
        Assert.True(music.isPlaying);
        Run("wait 70");
        Assert.True(music.isPlaying);
        Assert.True(audio.IsPlayingMusic());
    }

    [Fact]
    public void PooledEffectsReturnToThePoolWhenTheyEndAndTheFullPoolGivesNull()
    {
        ToMenu();
        FXManager manager = FXManager.instance;
        // Splash is capped at four live effects: four plays give four distinct active objects and
        // the fifth gives null.
        FXObj[] effects = Enumerable.Range(0, 4).Select(i => manager.PlayFX(FXID.Splash, new Vector3(i, 0.0f, 0.0f))).ToArray();
        Assert.Equal(4, effects.Distinct().Count());
        Assert.All(effects, fx => Assert.True(fx.gameObject.activeSelf && fx.IsPlaying()));
        Assert.Null(manager.PlayFX(FXID.Splash, Vector3.zero));

        // After 100 frames every splash has ended, been hidden and been parented back under the
        // manager, so the next play reuses one of them at the new position.
        Run("wait 100");
        Assert.All(effects, fx => Assert.False(fx.gameObject.activeSelf));
        Assert.All(effects, fx => Assert.Equal(manager.transform, fx.transform.parent));
        FXObj again = manager.PlayFX(FXID.Splash, Vector3.one);
        Assert.Contains(again, effects);
        Assert.True(again.IsPlaying());
        Assert.Equal(Vector3.one, again.transform.position);

        // A reset destroys the three idle ones, so three new ones can be made up to the cap.
        manager.Reset();
        Assert.Equal(3, Enumerable.Range(0, 3).Count(i => manager.PlayFX(FXID.Splash, Vector3.zero)));
        Assert.Null(manager.PlayFX(FXID.Splash, Vector3.zero));

        // A focus effect past the cap is skipped.
        for (int i = 0; i < 5; i++)
        {
            // Only checks that these calls do not throw once the focus cap is reached.
            manager.PlayFocus(Vector3.zero, Color.yellow);
        }
    }

    [Fact]
    public void CameraManagerBlendsToThePoseAlongTheCurve()
    {
        ToMenu();
        Camera camera = Camera.main;
        Vector3 from = camera.transform.position;
        CameraManager.instance.Blend(1.0f, GFCurve.EasyOut);
        CameraManager.instance.SetPose(new CameraPose(from + new Vector3(0.0f, 0.0f, 10.0f), Quaternion.identity, 40.0f));

        // Half the time gives three quarters of the way on the ease-out curve.
        Run("wait 30");
        // Ease-out at half time gives 0.75 of the way: z moves 7.5 of 10, and a field of view of
        // 45 means it began at 60 on its way to 40.
        Assert.Equal(from.z + 7.5f, camera.transform.position.z, 2);
        Assert.Equal(45.0f, camera.fieldOfView, 1);
        // 31 more frames pass the one-second end, so the pose is exact and blending is off.
        Run("wait 31");
        Assert.Equal(from.z + 10.0f, camera.transform.position.z, 3);
        Assert.Equal(40.0f, camera.fieldOfView, 3);
        Assert.False(CameraManager.instance.m_isBlending);
    }

    [Fact]
    public void CameraManagerWaitsForAPoseSnapsOnZeroDurationAndContinuesInterruptedBlends()
    {
        ToMenu();
        CameraManager manager = CameraManager.instance;
        Transform camera = Camera.main.transform;
        camera.position = new Vector3(5.0f, 5.0f, 5.0f);
        // With no pose set, the manager leaves a moved camera where it is.
        Run("wait 1");
        Assert.Equal(new Vector3(5.0f, 5.0f, 5.0f), camera.position);

        // A zero-duration blend jumps straight to the pose on the next frame.
        manager.Blend(0.0f);
        manager.SetPosition(Vector3.zero);
        Run("wait 1");
        Assert.Equal(Vector3.zero, camera.position);

        // The second blend starts where the first one was, and only its end calls back.
        int calls = 0;
        manager.Blend(1.0f, GFCurve.Linear, () => calls++);
        manager.SetPosition(new Vector3(10.0f, 0.0f, 0.0f));
        Run("wait 30");
        manager.Blend(1.0f, GFCurve.Linear, () => calls++);
        manager.SetPosition(new Vector3(5.0f, 10.0f, 0.0f));
        Run("wait 30");
        // Half of the first blend reaches (5,0,0), and half of the second from there toward
        // (5,10,0) is (5,5,0); positions are compared as text so small float error does not fail
        // the check.
        Assert.Equal(new Vector3(5.0f, 5.0f, 0.0f).ToString(), camera.position.ToString());
        Assert.Equal(0, calls);
        Run("wait 31");
        Assert.Equal(1, calls);
    }

    [Fact]
    public void EffectsStillPlayingWhenALevelEndsGoBackToTheirPool()
    {
        ToLevel();
        FXObj[] effects = Enumerable.Range(0, 4).Select(i => FXManager.instance.PlayFX(FXID.Splash, Vector3.zero)).ToArray();
        // Ends the level while all four splashes play; after 60 frames each still exists but is
        // inactive, and the pool hands one out again.
        PageGame.instance.OnArkFinished();
        Run("wait 60");
        Assert.All(effects, fx => Assert.True(fx && !fx.gameObject.activeSelf));
        Assert.NotNull(FXManager.instance.PlayFX(FXID.Splash, Vector3.zero));
    }

    [Fact]
    public void DebugMenuButtonFliesTheDebugCameraToItsChildPoseAndBackToThePlayers()
    {
        Player player = ToLevel();
        // The shortcut opens the debug menu; the camera flight reaches the child pose after 240
        // frames and returns to the players' view after 300 more.
        Run("press LeftShift+LeftControl+F1", "click GAME", "click Debug camera OFF", "wait 240");
        Assert.Equal(new Vector3(0.0f, 8.0f, -13.5f).ToString(), Camera.main.transform.position.ToString());
        Assert.Equal(45.0f, Camera.main.fieldOfView, 1);
        Run("wait 300");
        Assert.Equal(new Vector3(0.0f, 4.0f, -8.0f).ToString(), Camera.main.transform.position.ToString());
        Assert.Equal(40.0f, Camera.main.fieldOfView, 3);
        Run("click Debug camera ON", "wait 1");
        // Turning the debug camera back on puts it at (0,12,-12) from the player, within 0.01.
        Assert.True((Camera.main.transform.position - player.transform.position - new Vector3(0.0f, 12.0f, -12.0f)).magnitude < 0.01f);
    }

    [Fact]
    public void LevelSessionAndQuitSendTheirAnalyticsEvents()
    {
        ToLevel();
        // A second joystick joins before the level ends, giving two active players.
        Run("press J2ButtonA", "wait 30");
        Assert.Equal(2, Game.GetActivePlayersCount());
        Game.GetPlayerProfile(0).m_inventory[(int)ItemType.Gold] = 2;
        Game.GetPlayerProfile(1).m_inventory[(int)ItemType.Silver] = 2;
        Game.GetPlayerProfile(1).m_deaths = 1;
        PageGame.instance.OnArkFinished();
        Run("wait 200");

        Dictionary<string, object> level = LastEvent("LevelSession");
        Assert.Equal("success", level["endmode"]);
        Assert.Equal(2, level["players"]);
        Assert.Equal(1, level["deaths"]);
        // Gold counts 3 and silver 1, as the quit test gets 3 from one gold: player 0 has 6 and
        // player 1 has 2, so the score is 8.
        Assert.Equal(8, level["score"]);
        Assert.Equal(0.5f, (float)level["unbalance"], 3);

        Run("quit");
        // Quit sends the app-wide events; the finished level counts once in AppSession.
        Assert.Equal(1, LastEvent("AppSession")["levels"]);
        Assert.Equal(1, LastEvent("Avatars1")["a01"]);
        Assert.Equal(1, LastEvent("Avatars1")["a02"]);
        Assert.Equal(0, LastEvent("Avatars1")["a03"]);
        Assert.Equal(0, LastEvent("Avatars2")["a15"]);
    }

    [Fact]
    public void AQuitLevelIsReportedButNotCountedAndOnePlayerIsNotUnbalanced()
    {
        ToLevel();
        Game.GetPlayerProfile(0).m_inventory[(int)ItemType.Gold] = 1;
        // Start then X leaves the level for the main menu, ending it as a quit.
        Run("press J1ButtonStart", "wait 40", "press J1ButtonX", "wait 200");
        Assert.Equal(new[] { "PageMain" }, OpenPages());

        Dictionary<string, object> level = LastEvent("LevelSession");
        Assert.Equal("quit", level["endmode"]);
        Assert.Equal(1, level["players"]);
        Assert.Equal(3, level["score"]);
        Assert.Equal(0.0f, level["unbalance"]);

        Run("quit");
        Assert.Equal(0, LastEvent("AppSession")["levels"]);
        Assert.Equal(1, LastEvent("Avatars1")["a01"]);
    }

    [Fact]
    public void ModsStartAndStopByNameAndUpdateOnlyWhileRunning()
    {
        ToMenu();
        ModManager mods = ModManager.instance;
        CountingMod counter = new GameObject("Counter").AddComponent<CountingMod>();
        counter.transform.parent = mods.transform;
        // Replaces the list with the first shipped mod plus the counter, so both can be found by
        // name.
        mods.m_mods = new[] { mods.m_mods[0], counter };
        Assert.False(mods.FindMod("Mod").IsRunning());

        mods.StartMod("Mod");
        mods.StartMod("Counter");
        // An unknown name is ignored without error.
        mods.StartMod("Nothing");
        Run("wait 10");
        Assert.True(mods.FindMod("Mod").IsRunning());
        // Ten frames give ten updates, one per frame.
        Assert.Equal(10, counter.m_updates);

        // A paused application updates no manager.
        Run("pause", "wait 5", "resume");
        Assert.Equal(10, counter.m_updates);

        // Stopping one mod leaves the other running.
        mods.StopMod("Counter");
        Run("wait 5");
        Assert.Equal(10, counter.m_updates);
        Assert.True(mods.FindMod("Mod").IsRunning());
        mods.StopMod("Mod");
        Assert.False(mods.FindMod("Mod").IsRunning());
    }

    [Fact]
    public void AMousePressIsANewTouchForOneFrameAndLiftedPointersAreDropped()
    {
        Boot();
        Run("wait 1");
        InputTouch touches = InputTouch.instance;
        // The mouse is the pointer with id -1; its press shows as just touched for this frame
        // only.
        Input.mousePosition = new Vector3(120.0f, 80.0f, 0.0f);
        Input.SetMouseButton(0, true);
        Run("wait 1");
        GameTouch touch = null;
        Assert.True(touches.GetGameTouch(-1, ref touch));
        Assert.True(touch.m_justTouched);
        Assert.False(touch.m_uiTouch);
        Assert.Equal(new Vector2(120.0f, 80.0f), touch.m_position);

        Input.mousePosition = new Vector3(150.0f, 90.0f, 0.0f);
        // A finger touch with id 3 is tracked alongside the mouse pointer.
        Input.SetTouches(new Touch { fingerId = 3, position = new Vector2(10.0f, 10.0f) });
        Run("wait 1");
        GameTouch held = null;
        Assert.True(touches.GetGameTouch(-1, ref held));
        Assert.Same(touch, held);
        Assert.False(held.m_justTouched);
        Assert.Equal(new Vector2(150.0f, 90.0f), held.m_position);
        // The held pointer keeps the same GameTouch object, updates its position and remembers
        // where it first touched.
        Assert.Equal(new Vector2(120.0f, 80.0f), held.m_originalPosition);
        Assert.True(touches.IsTouchValid(3));

        // Both pointers lift in the same frame.
        Input.ReleaseAll();
        Run("wait 1");
        Assert.False(touches.IsTouchValid(-1));
        Assert.False(touches.IsTouchValid(3));
    }

    static int FreePort()
    {
        // Port 0 lets the system pick a free port; the probe is stopped so the port can be used by
        // the caller.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    static string RunMessenger(string url)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            // Adding the component starts the Messenger, which then posts on its own as frames are
            // stepped.
            Messenger messenger = new GameObject("Messenger").AddComponent<Messenger>();
            messenger.url = url;
            messenger.message = "hi there&bye";
            messenger.to = 3;
            // Steps the player loop every 10 ms, up to about ten seconds, until a line containing
            // WWW is logged.
            for (int i = 0; i < 1000 && !log.ToString().Contains("WWW"); i++)
            {
                PlayerLoop.Step();
                Thread.Sleep(10);
            }
            return log.ToString();
        }
        finally
        {
            // Console output is restored even if the run throws.
            Console.SetOut(console);
        }
    }

    [Fact]
    public void MessengerPostsItsFormAndLogsTheReplyOrTheError()
    {
        string url = "http://127.0.0.1:" + FreePort() + "/";
        using (HttpListener listener = new HttpListener())
        {
            listener.Prefixes.Add(url);
            listener.Start();
            // The server task takes one request, replies with stored and returns the method and
            // raw body.
            Task<string> server = Task.Run(async () =>
            {
                HttpListenerContext context = await listener.GetContextAsync();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] reply = Encoding.UTF8.GetBytes("stored");
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
                return context.Request.HttpMethod + " " + body;
            });

            Assert.Contains("WWW Ok!: stored", RunMessenger(url));
            Assert.True(server.Wait(10000));
            // The message arrives escaped twice: a space becomes %20 and then %2520, and & becomes
            // %26 and then %2526.
            Assert.Equal("POST set=&aid=10&to=3&from=1&message=hi%2520there%2526bye", server.Result);
        }

        // A fresh port with no listener makes the post fail, which must log only the error line.
        string error = RunMessenger("http://127.0.0.1:" + FreePort() + "/");
        Assert.Contains("WWW Error: ", error);
        Assert.DoesNotContain("WWW Ok", error);
    }

    [Fact]
    public void CinematicKeysFireOnceAsTheTimePassesThem()
    {
        GameObject door = new GameObject("Door");
        door.SetActive(false);
        GameObject wall = new GameObject("Wall");
        int fired = 0;
        GFCinematic cinematic = new GameObject("Cinematic").AddComponent<GFCinematic>();
        AudioSource voice = cinematic.gameObject.AddComponent<AudioSource>();
        voice.playOnAwake = false;
        voice.clip = new AudioClip("Voice", 5.0f);
        // Builds a key that turns one object on and the other off, and adds its value to fired
        // when its event runs.
        Func<float, GameObject, GameObject, int, GFCinematicKey> key = (time, on, off, add) =>
        {
            GFCinematicKey k = new GFCinematicKey { m_time = time, m_activateObjects = new[] { on }, m_deactivateObjects = new[] { off }, m_event = new UnityEvent() };
            k.m_event.AddListener(() => fired += add);
            return k;
        };
        // Values 100, 1 and 10 show which keys have fired; the key at time zero never adds its
        // 100.
        cinematic.m_keys = new[] { key(0.0f, wall, door, 100), key(0.3f, door, wall, 1), key(0.7f, wall, door, 10) };
        cinematic.m_keys[1].m_audioSource = voice;

        // 15 frames is 0.25 s, before the 0.3 key; 10 more pass it, switching door and wall and
        // starting the five-second voice.
        Run("wait 15");
        Assert.Equal(0, fired);
        Assert.False(door.activeSelf);
        Assert.True(wall.activeSelf);
        Run("wait 10");
        Assert.Equal(1, fired);
        Assert.True(door.activeSelf);
        Assert.False(wall.activeSelf);
        Assert.True(voice.isPlaying);
        // 60 more frames pass 0.7, so only its 10 is added and the objects switch back.
        Run("wait 60");
        Assert.Equal(11, fired);
        Assert.False(door.activeSelf);
        Assert.True(wall.activeSelf);
    }
}
