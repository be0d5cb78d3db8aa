/*
 * Exercises standalone game parts: screen and portrait captures, the trailer, characters with
 * their controllers and follow camera, and small UI and item components. Captures are checked by
 * reading back the written PNG files, and ReadPng returns their raw rows for pixel checks. Most
 * tests start with Boot or ToMenu and advance frames with Run, while the trailer test steps
 * PlayerLoop itself. Objects whose fields must be set before they start are built inactive and
 * switched on afterwards. Frame counts assume 60 frames a second, as the half-way fade after 15
 * frames of a 0.5 s fade shows.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PartsTests : GameTest
{
    /// <summary>
    /// Checks the PNG signature and the IHDR size, and returns the stored rows (top first, each
    /// with its filter byte, then RGBA).
    /// </summary>
    static byte[] ReadPng(string file, int width, int height)
    {
        byte[] png = File.ReadAllBytes(file);
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, png.Take(8).ToArray());
        // Offset 12 skips the signature and IHDR's length field to reach the chunk type; width and
        // height follow as big-endian 32-bit values at 16 and 20.
        Assert.Equal("IHDR", Encoding.ASCII.GetString(png, 12, 4));
        Assert.Equal(width, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
        Assert.Equal(height, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
        // IHDR's 13 data bytes and CRC end at offset 33, so the next chunk's type is at 37 and its
        // data at 41; the whole image is expected in that one IDAT.
        Assert.Equal("IDAT", Encoding.ASCII.GetString(png, 37, 4));
        MemoryStream rows = new MemoryStream();
        // Only the inflated bytes are returned, filter bytes included, with no filtering undone.
        new ZLibStream(new MemoryStream(png, 41, png.Length - 41), CompressionMode.Decompress).CopyTo(rows);
        return rows.ToArray();
    }

    [Fact]
    public void ScreenShotsAndPortraitsArePngFilesOfTheAskedSize()
    {
        Boot();
        // The capture tests check the background alpha of 0.6.
        Camera camera = new GameObject("PhotoCamera").AddComponent<Camera>();
        camera.tag = "MainCamera";
        camera.backgroundColor = new Color(1f, 0.2f, 0f, 0.6f);

        // F12 takes a plain capture in the data folder, named after the resolution and the date.
        ScreenShot shot = UnityEngine.Object.FindObjectOfType<ScreenShot>();
        Run("press F12");
        string plain = Assert.Single(Directory.GetFiles(m_data, "*.png"));
        // Backslashes become slashes so the pattern matches Windows paths too.
        Assert.Matches(@"/shot_1920x1080_\d{6}_\d{6}\.png$", plain.Replace('\\', '/'));
        ReadPng(plain, 1920, 1080);
        // Deleting the file leaves the folder empty, so later checks see only new captures.
        File.Delete(plain);

        // A request from the inspector gives one custom capture, rendered from the main camera with
        // its background's alpha.
        shot.m_fileName = "custom";
        shot.m_appendDate = false;
        shot.m_customCapture = true;
        // The request is taken on the next frame using the name, date and custom settings set
        // above.
        shot.m_requestCapture = true;
        Run("wait 1");
        string custom = Path.Combine(m_data, "custom_1920x1080.png");
        // Byte 0 is the first row's filter byte, so byte 4 is the first pixel's alpha: 0.6 × 255 =
        // 153, the camera background's alpha.
        Assert.Equal(153, ReadPng(custom, 1920, 1080)[4]);
        // The camera's target texture is cleared after the custom render.
        Assert.Null(camera.targetTexture);
        File.Delete(custom);
        Run("wait 2");
        // Two more frames write nothing, so the request produced a single capture.
        Assert.Empty(Directory.GetFiles(m_data, "*.png"));

        // The portrait: the left half of the mask is opaque, and the forward texture blacks out the
        // bottom-left pixel.
        GameObject studio = new GameObject("Studio");
        // The studio stays inactive until its children and fields are in place.
        studio.SetActive(false);
        GameObject avatar = new GameObject("Avatar2");
        // The avatar sits under PlayerSpawn inside the studio, and its name appears in the
        // portrait's file name.
        avatar.transform.SetParent(new GameObject("PlayerSpawn").transform);
        avatar.transform.parent.SetParent(studio.transform);
        Animator animator = avatar.AddComponent<Animator>();
        new GameObject("Model").AddComponent<SkinnedMeshRenderer>().transform.SetParent(avatar.transform);
        PhotoCharacters photo = studio.AddComponent<PhotoCharacters>();
        photo.m_width = 8;
        photo.m_height = 4;
        photo.m_filePath = m_data + "/photo";
        photo.m_mask = new Texture2D(8, 4);
        photo.m_forward = new Texture2D(8, 4);
        // The mask is white on x 0 to 3, the left half of the 8 × 4 image.
        for (int x = 0; x < 4; x++)
        {
            for (int y = 0; y < 4; y++)
            {
                photo.m_mask.SetPixel(x, y, Color.white);
            }
        }
        photo.m_forward.SetPixel(0, 0, Color.white);
        studio.SetActive(true);
        Run("wait 10");
        // After the portrait the avatar's animator is left off and the time scale is back at 1.
        Assert.False(animator.enabled);
        Assert.Equal(1f, Time.timeScale);
        byte[] rows = ReadPng(Path.Combine(m_data, "photo_Avatar2.png"), 8, 4);
        // Rows are 1 + 8 × 4 = 33 bytes and stored top first, while texture y counts from the
        // bottom, hence row 3 - y. For example, at(1, 2, 3) reads byte 1 × 33 + 1 + 4 + 3 = 41.
        Func<int, int, int, byte> at = (x, y, channel) => rows[(3 - y) * 33 + 1 + x * 4 + channel];
        // Inside the mask the camera background shows at full alpha: 0.2 × 255 = 51 for green.
        Assert.Equal(new byte[] { 255, 51, 0, 255 }, new[] { at(1, 2, 0), at(1, 2, 1), at(1, 2, 2), at(1, 2, 3) });
        // Where the forward texture is white, the pixel comes out opaque black.
        Assert.Equal(new byte[] { 0, 0, 0, 255 }, new[] { at(0, 0, 0), at(0, 0, 1), at(0, 0, 2), at(0, 0, 3) });
        // Outside the mask, at x 5, the alpha is 0.
        Assert.Equal(0, at(5, 2, 3));
    }

    /// <summary>
    /// Builds a figure with a skinned Model and a Hips/Spine chain turned by the given angle, so
    /// poses can be compared bone by bone.
    /// </summary>
    static GameObject Figure(string name, float angle)
    {
        GameObject figure = new GameObject(name);
        new GameObject("Model").AddComponent<SkinnedMeshRenderer>().transform.SetParent(figure.transform);
        Transform hips = new GameObject("Hips").transform;
        hips.SetParent(figure.transform);
        hips.localRotation = Quaternion.Euler(0f, angle, 0f);
        Transform spine = new GameObject("Spine").transform;
        spine.SetParent(hips);
        spine.localRotation = Quaternion.Euler(angle, 0f, 0f);
        return figure;
    }

    [Fact]
    public void TrailerFadesCopiesPosesAndDances()
    {
        // The trailer runs in a scene of its own, without the game's Main, whose UI has another "Fade".
        PlayerLoop.Reset();
        // The test reads the trailer's fade level from this material's alpha.
        Material fade = new GameObject("Fade").AddComponent<MeshRenderer>().material;
        GameObject stage = new GameObject("Trailer");
        stage.SetActive(false);
        Trailer trailer = stage.AddComponent<Trailer>();
        // The four avatars are at 0°, while poses 0 to 3 are turned 20°, 40°, 60° and 80°.
        trailer.m_avatars = Enumerable.Range(0, 4).Select(i => Figure("Avatar" + i, 0f)).ToArray();
        foreach (GameObject avatar in trailer.m_avatars)
        {
            avatar.AddComponent<Animator>();
        }
        trailer.m_avatarPoses = Enumerable.Range(0, 4).Select(i => Figure("Pose" + i, 20f * (i + 1)).transform).ToArray();
        stage.SetActive(true);

        // One second into the opening fade the level is about half, and 65 more frames clear it.
        PlayerLoop.Step(60);
        Assert.InRange(fade.color.a, 0.4f, 0.6f);
        Renderer[] models = trailer.m_avatars.Select(a => a.GetComponentsInChildren<SkinnedMeshRenderer>()[0]).ToArray();
        // Each avatar model gets its own material, and all of them share the same colour.
        Assert.All(models, m => Assert.Equal(GFColor.UintToColor(0xFF707070), m.sharedMaterial.color));
        Assert.Equal(4, models.Select(m => m.sharedMaterial).Distinct().Count());
        PlayerLoop.Step(65);
        Assert.Equal(0f, fade.color.a);
        // FadeOut(1f) is about half after 29 frames and full after 64.
        trailer.FadeOut(1f);
        PlayerLoop.Step(29);
        Assert.InRange(fade.color.a, 0.4f, 0.6f);
        PlayerLoop.Step(35);
        Assert.Equal(1f, fade.color.a);

        // Pose B is held for 0.6 s with the animators off.
        trailer.SetPoseB();
        Transform pose = trailer.m_avatarPoses[1];
        // SetPoseB copies the second pose's hips and spine rotations onto every avatar and turns
        // the animators off.
        foreach (GameObject avatar in trailer.m_avatars)
        {
            Assert.True(avatar.transform.Find("Hips").localRotation == pose.Find("Hips").localRotation);
            Assert.True(avatar.transform.Find("Hips/Spine").localRotation == pose.Find("Hips/Spine").localRotation);
            Assert.False(avatar.GetComponent<Animator>().enabled);
        }
        // The 0.6 s hold is 36 frames, so the animators are still off at 30 and back on by 40.
        PlayerLoop.Step(30);
        Assert.False(trailer.m_avatars[3].GetComponent<Animator>().enabled);
        PlayerLoop.Step(10);
        Assert.All(trailer.m_avatars, a => Assert.True(a.GetComponent<Animator>().enabled));

        // Dance gives all avatars the same stance and each one its own action, from 1 to 4.
        trailer.Dance();
        for (int i = 0; i < 4; i++)
        {
            Animator animator = trailer.m_avatars[i].GetComponent<Animator>();
            Assert.Equal(1, animator.GetInteger("Stance"));
            Assert.Equal(i + 1, animator.GetInteger("Action"));
        }
    }

    /// <summary>
    /// A character as a designer builds one, left inactive so its fields can be set before Awake.
    /// </summary>
    static GameObject Character<TBody, TAnimation>(string name, float x) where TBody : GFCharacterBase where TAnimation : Behaviour
    {
        GameObject character = new GameObject(name);
        character.SetActive(false);
        character.transform.position = new Vector3(x, 0f, 0f);
        // A rigidbody with an upright capsule 1.8 m tall, plus a trigger sphere at the feet.
        character.AddComponent<Rigidbody>();
        CapsuleCollider capsule = character.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0f, 0.9f, 0f);
        capsule.radius = 0.3f;
        capsule.height = 1.8f;
        SphereCollider feet = character.AddComponent<SphereCollider>();
        feet.isTrigger = true;
        feet.center = new Vector3(0f, 0.3f, 0f);
        feet.radius = 0.4f;
        character.AddComponent<TAnimation>();
        character.AddComponent<TBody>();
        return character;
    }

    [Fact]
    public void StandAloneCharactersWalkFromTheirControllersAndTheCameraFollows()
    {
        Boot();
        GameObject ground = new GameObject("Ground");
        // The ground is 40 m wide with its top at y 0, under both characters at x 45 and 55.
        ground.transform.position = new Vector3(50f, -0.5f, 0f);
        ground.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
        Transform view = new GameObject("View").AddComponent<Camera>().transform;

        GameObject player = Character<GFCharacterSkeleton, Animation>("SoldierPlayer", 45f);
        player.AddComponent<GFCharacterCamera>().m_camera = view;
        player.AddComponent<GFPlayerController>();
        player.SetActive(true);
        GameObject soldier = Character<GFCharacterSoldier, Animator>("Soldier", 55f);
        soldier.GetComponent<GFCharacterSoldier>().m_walkSpeed = 2f;
        GFAIController ai = soldier.AddComponent<GFAIController>();
        soldier.SetActive(true);
        // m_target is private, so the test reads it by reflection to follow the soldier's goals.
        FieldInfo target = typeof(GFAIController).GetField("m_target", BindingFlags.NonPublic | BindingFlags.Instance);
        // With seed 7 the soldier's first goal is the player (a zero target).
        Assert.Equal(Vector3.zero, (Vector3)target.GetValue(ai));

        Run("wait 10");
        // With no input for 10 frames, the player idles where it was placed.
        Assert.Equal("Idle1", player.GetComponent<Animation>().currentClip);
        Assert.Equal(45f, player.transform.position.x, 2);

        // The stronger axis wins and turns the character onto the world axis; Run goes faster.
        Input.SetAxis("P1MoveH", 1f);
        Run("wait 60");
        // A second of walking right moves the player 0.25 to 0.4 m along x and turns it to face
        // +x; the camera follows 1.7 m up and 3 m back.
        Assert.InRange(player.transform.position.x, 45.25f, 45.4f);
        Assert.Equal("Walk", player.GetComponent<Animation>().currentClip);
        Assert.True(player.transform.forward.x > 0.99f);
        Assert.True((player.transform.position + new Vector3(0f, 1.7f, -3f) - view.position).magnitude < 0.01f);
        // Vertical -0.5 outweighs horizontal 0.2, so the player heads toward -z, and with Run the
        // 30 frames reach z between -2 and -1.4.
        Input.SetAxis("P1MoveV", -0.5f);
        Input.SetAxis("P1MoveH", 0.2f);
        Input.SetAxis("P1Run", 1f);
        Run("wait 30");
        Assert.InRange(player.transform.position.z, -2f, -1.4f);
        // After release, two frames let the player settle; it must then stay put and idle.
        Input.ReleaseAll();
        Run("wait 2");
        Vector3 stop = player.transform.position;
        Run("wait 30");
        Assert.Equal("Idle1", player.GetComponent<Animation>().currentClip);
        Assert.True((stop - player.transform.position).magnitude < 0.01f);

        // The soldier stops 2 m short of the player, then walks right onto a point near by.
        Assert.True(soldier.GetComponent<Animator>().GetBool("Move"));
        // The test waits up to 600 frames for the goal to change from the player to a point.
        for (int i = 0; i < 600 && (Vector3)target.GetValue(ai) == Vector3.zero; i++)
        {
            Run("wait 1");
        }
        Vector3 gap = player.transform.position - soldier.transform.position;
        gap.y = 0f;
        // The soldier has stopped 1.8 to 2 m from the player, measured on the ground plane.
        Assert.InRange(gap.magnitude, 1.8f, 2f);
        Vector3 point = (Vector3)target.GetValue(ai);
        Vector3 offset = point - soldier.transform.position;
        // The new point is at the soldier's height and lies within -2 to 1 m of it on x and z.
        Assert.True(offset.y == 0f && offset.x >= -2f && offset.x <= 1f && offset.z >= -2f && offset.z <= 1f);
        // The test waits up to 300 frames for the soldier to reach the point before its goal
        // changes again.
        for (int i = 0; i < 300 && (Vector3)target.GetValue(ai) == point; i++)
        {
            Run("wait 1");
        }
        gap = point - soldier.transform.position;
        gap.y = 0f;
        Assert.True(gap.magnitude < 0.1f);

        // Against a wall the feet keep their contact: a jump still lands, and the camera comes in front of the wall.
        GameObject wall = new GameObject("Wall");
        // The thin wall stands 0.4 m behind the player along -z, between the player and a camera
        // that follows 3 m back.
        wall.transform.position = player.transform.position + new Vector3(0f, 1f, -0.4f);
        wall.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 0.1f);
        // One frame of jump input, then two seconds to land.
        Input.SetAxis("P1Jump", 1f);
        Run("wait 1");
        Input.ReleaseAll();
        Run("wait 120");
        Assert.True(player.GetComponent<GFCharacterBase>().IsStanding());
        Assert.Equal(0f, player.transform.position.y, 1);
        // The camera must end up in front of the wall instead of behind it at its usual offset.
        Assert.True(view.position.z > wall.transform.position.z, view.position + " behind " + wall.transform.position);
    }

    [Fact]
    public void SmallPartsCountFadeShowAndScale()
    {
        ToMenu();

        // FPS shows the rate; Show turns its text and the backing image on.
        Text fps = FPS.instance.GetComponent<Text>();
        Image back = fps.transform.parent.GetComponent<Image>();
        // FPS counts 60, and its text and backing image both start hidden.
        Assert.Equal("60", fps.text);
        Assert.False(fps.enabled || back.enabled);
        FPS.Show(true);
        Assert.True(fps.enabled && back.enabled);

        // Fade calls back once the level passes 1 or 0, and runs on while paused.
        Fade fade = Fade.instance;
        Image veil = fade.GetComponent<Image>();
        int calls = 0;
        Assert.False(fade.IsFading());
        // A fade out over 0.5 s is about half after 15 frames and calls back after 30; afterwards
        // the fade still reports IsFading.
        fade.FadeOut(0.5f, () => calls++);
        Run("wait 15");
        Assert.InRange(veil.color.a, 0.4f, 0.6f);
        Assert.True(veil.enabled && fade.IsFading());
        Run("wait 16");
        Assert.Equal(1, calls);
        Assert.True(fade.IsFading());
        // With time stopped, FadeIn still finishes within 31 frames, adds 10 to calls and turns
        // the veil off.
        Time.timeScale = 0f;
        fade.FadeIn(0.5f, () => calls += 10);
        Run("wait 31");
        Assert.Equal(11, calls);
        Assert.False(fade.IsFading() || veil.enabled);
        // The time scale is restored so later frames advance.
        Time.timeScale = 1f;

        // The counter jumps, or steps one unit at a time when animated, down as well as up.
        GameObject score = new GameObject("Score");
        TextMeshProUGUI text = score.AddComponent<TextMeshProUGUI>();
        UICounter counter = score.AddComponent<UICounter>();
        // The counter writes 0 into the text on start. SetValue without animation shows the value
        // at once and leaves the counter ready.
        Assert.Equal("0", text.text);
        counter.SetValue(5);
        Assert.True(counter.IsReady());
        Assert.Equal("5", text.text);
        // Animated, one frame moves 5 to 6, and the counter is busy until it reaches 8; from 8
        // down to 6 it steps the same way.
        counter.SetValue(8, true);
        Assert.False(counter.IsReady());
        Run("wait 1");
        Assert.Equal("6", text.text);
        Run("wait 120");
        Assert.True(counter.IsReady());
        Assert.Equal("8", text.text);
        counter.SetValue(6, true);
        Run("wait 120");
        Assert.Equal("6", text.text);

        // The bar shows only for a positive value, as wide as the value.
        GameObject bar = new GameObject("Bar");
        new GameObject("ProgressBarNeon").transform.SetParent(bar.transform);
        ProgressionBar progression = bar.AddComponent<ProgressionBar>();
        Assert.False(bar.activeSelf);
        // A value of 0.5 gives the neon child an x scale of 0.5, with y and z at 0.05.
        progression.SetValue(0.5f);
        Assert.True(bar.activeSelf);
        Assert.Equal(new Vector3(0.5f, 0.05f, 0.05f), bar.transform.Find("ProgressBarNeon").localScale);
        progression.SetValue(0f);
        Assert.False(bar.activeSelf);

        // The menu water bobs down one unit and back every 4 s, and stays in place when still.
        MenuWater water = new GameObject("MenuWater").AddComponent<MenuWater>();
        // Starting at y 2, the water is sampled for 240 frames (four seconds), recording its
        // lowest and highest y and the frames where they were reached.
        water.transform.localPosition = new Vector3(0f, 2f, 0f);
        // low starts at 2 and high at 0, so the first samples replace them.
        float low = 2f;
        float high = 0f;
        int lowAt = 0;
        int highAt = 0;
        for (int i = 0; i < 240; i++)
        {
            Run("wait 1");
            float y = water.transform.localPosition.y;
            lowAt = y < low ? i : lowAt;
            highAt = y > high ? i : highAt;
            low = Mathf.Min(low, y);
            high = Mathf.Max(high, y);
        }
        Assert.Equal(1f, low, 2);
        Assert.Equal(2f, high, 2);
        // The low and high points come about 120 frames, or two seconds, apart: half of the 4 s
        // cycle.
        Assert.InRange(Math.Abs(highAt - lowAt), 118, 122);
        water.m_animated = false;
        // When animation is off, the water returns to its rest height of 2.
        Run("wait 1");
        Assert.Equal(2f, water.transform.localPosition.y);

        // Holding pickup on a treasure takes its pickup time (1 s); letting go starts over.
        Item gold = new GameObject("Gold").AddComponent<Item>();
        gold.m_type = ItemType.Gold;
        // 30 frames of holding fill half of the 1 s pickup, and WorkPickup keeps returning false.
        for (int i = 0; i < 30; i++)
        {
            Run("wait 1");
            Assert.False(gold.WorkPickup());
        }
        Assert.Equal(0.5f, gold.GetProgression(), 2);
        bool done = false;
        // 32 more frames pass the remaining 30, so WorkPickup reports done and progress is exactly
        // 1.
        for (int i = 0; i < 32; i++)
        {
            Run("wait 1");
            done = gold.WorkPickup();
        }
        Assert.True(done);
        Assert.Equal(1f, gold.GetProgression());
        // CancelPickup drops the progress back to 0.
        gold.CancelPickup();
        Assert.Equal(0f, gold.GetProgression());
    }
}
