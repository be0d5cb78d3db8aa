/*
 * Drives the menus with scripted key, pad and click input through Run, then checks the open pages,
 * panel texts, input channels and config values. The controls tests pair 1-based panel numbers
 * with 0-based channel indices. The debug-menu tests read the labels the immediate GUI drew into
 * GUILayout.Drawn and click items by their current label. The message tests call PageMessage.Show
 * directly, and the last test writes a broken config file before starting. Tests that save call
 * Boot again and read Config afterwards to see what was kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// Panels are named from 1, so Panel(n) shows the channel at Channel(n - 1); panel 3 goes with
    /// Channel(2) below.
    /// </summary>
    static Transform Panel(int number)
    {
        return PageControls.instance.transform.Find("PlayerControls" + number);
    }

    static string PanelText(int number)
    {
        // The text has four lines (device, scheme, alignment, movement), and the focused row is
        // wrapped in a white color tag.
        return Panel(number).Find("Text").GetComponent<Text>().text;
    }

    static PlayerInputChannel Channel(int index)
    {
        return InputPlayers.instance.m_channels[index];
    }

    static PlayerActionMapping Mapping(int index)
    {
        return InputPlayers.instance.m_mappings[index];
    }

    [Fact]
    public void ControlsPageEditsAPanelDetectsAPadSavesAndGoesBack()
    {
        ToMenu();
        // X opens the controls page; 70 frames let the page change finish before anything is
        // checked.
        Run("press J1ButtonX", "wait 70");
        Assert.Equal(new[] { "PageControls" }, OpenPages());
        // Before any edit, the third panel is marked disconnected.
        Assert.True(Panel(3).Find("Disconnected").gameObject.activeSelf);

        // Third panel, alignment row, then the scheme row above it.
        Run("press J1StickLX=1", "press J1StickLX=1", "press J1StickLY=-1", "press J1StickLY=-1", "press J1ButtonA");
        // Stick up moves from the alignment row to the scheme row, and A switches main to left.
        // Only panel 3 changes: its channel takes Mapping(1) and keeps device index 2, shown as
        // gamepad 3.
        Run("press J1StickLY=1", "press J1ButtonA");
        Assert.Equal("gamepad 3\n<color=white>left scheme</color>\nunaligned\nsmooth", PanelText(3));
        Assert.Equal("gamepad 2\nmain scheme\naligned\nsmooth", PanelText(2));
        Assert.Same(Mapping(1), Channel(2).m_mapping);
        Assert.Equal(2, Channel(2).m_deviceIndex);

        // Detection: only the focused panel stays while waiting, and the second pad's A takes it.
        Run("press J1ButtonX");
        // Assert.Single with a filter checks that exactly one page besides the controls page is
        // open, and that it is the detection page.
        Assert.Equal("PageDetectControl", Assert.Single(OpenPages(), p => p != "PageControls"));
        Assert.False(Panel(1).gameObject.activeSelf);
        // The second pad's A press is the one detected. Device index 1 shows as gamepad 2, the
        // scheme goes back to main (Mapping(0)), the focus returns to the scheme row and the
        // hidden panels reappear.
        Run("press J2ButtonA");
        Assert.Equal(new[] { "PageControls" }, OpenPages());
        Assert.True(Panel(1).gameObject.activeSelf);
        Assert.Equal("gamepad 2\n<color=white>main scheme</color>\nunaligned\nsmooth", PanelText(3));
        Assert.Equal(1, Channel(2).m_deviceIndex);
        Assert.Same(Mapping(0), Channel(2).m_mapping);
        Assert.False(Panel(3).Find("Disconnected").gameObject.activeSelf);

        // B returns to the main page; the reboot below shows that the edit was kept.
        Run("press J1ButtonB", "wait 70");
        Assert.Equal(new[] { "PageMain" }, OpenPages());

        Boot();
        Run("wait 1");
        ConfigDataControls saved = Config.instance.m_data.m_controls[2];
        // The third saved entry holds device 1 with scheme, alignment and movement all 0, matching
        // the panel's gamepad 2, main scheme, unaligned, smooth.
        Assert.Equal(new[] { 1, 0, 0, 0 }, new[] { saved.m_deviceIndex, saved.m_deviceMapping, saved.m_moveAligned, saved.m_moveSmooth });
    }

    [Fact]
    public void ControlsFocusStopsAtTheEdgesAndDevicesCycleThroughTheKeyboardKeepingTheScheme()
    {
        ToMenu();
        // Left and Up at the top-left edge leave the focus on the first panel's device row.
        Run("press J1ButtonX", "wait 70", "press LeftArrow", "press UpArrow");
        Assert.StartsWith("<color=white>gamepad 1</color>", PanelText(1));

        // Five steps right and four down end on the last panel's last row.
        for (int i = 0; i < 5; i++)
        {
            Run("press RightArrow", "press DownArrow");
        }
        // Presses past the edge are ignored, so four panels and four rows end on panel 4's 8D row.
        Assert.Equal("keyboard\nmain scheme\nunaligned\n<color=white>8D</color>", PanelText(4));
        // The selection frame follows the focused row; on the last row it sits at y -166.
        Assert.Equal(new Vector2(0.0f, -166.0f), Panel(4).Find("Selection").GetComponent<RectTransform>().anchoredPosition);
        // Return cycles the focused option; two presses from 8D land on smooth.
        Run("press Return", "press Return");
        Assert.EndsWith("<color=white>smooth</color>", PanelText(4));

        // Keyboard with the left scheme steps to the first pad with its left scheme, then through
        // the four pads back to the keyboard.
        Run("press UpArrow", "press UpArrow", "press Return", "press UpArrow", "press Return");
        // Up twice reaches the scheme row, and Return sets the left scheme. Up again reaches the
        // device row, where Return moves from keyboard to gamepad 1 with the left scheme kept:
        // Mapping(1), device index 0.
        Assert.Equal("<color=white>gamepad 1</color>\nleft scheme\nunaligned\nsmooth", PanelText(4));
        Assert.Same(Mapping(1), Channel(3).m_mapping);
        Assert.Equal(0, Channel(3).m_deviceIndex);
        Run("press Return", "press Return", "press Return");
        // Three more presses pass gamepads 2 and 3 and stop on gamepad 4, which is flagged
        // disconnected.
        Assert.StartsWith("<color=white>gamepad 4</color>", PanelText(4));
        Assert.True(Panel(4).Find("Disconnected").gameObject.activeSelf);
        Run("press Return");
        Assert.StartsWith("<color=white>keyboard</color>\nleft scheme", PanelText(4));
        // Back on the keyboard the left scheme is kept, but as Mapping(4), not the pad's
        // Mapping(1).
        Assert.Same(Mapping(4), Channel(3).m_mapping);
        Assert.False(Panel(4).Find("Disconnected").gameObject.activeSelf);
    }

    [Fact]
    public void F1OpensTheDebugMenuWhoseConfigTogglesChangeTheConfigAndAreSaved()
    {
        Boot();
        Run("wait 5", "press F1");
        // GUILayout.Drawn lists the labels drawn in the last frame, in order; F1 shows only the
        // three section buttons.
        Assert.Equal(new[] { "SYSTEM", "CONFIG", "GAME" }, GUILayout.Drawn);
        Run("click SYSTEM");
        Assert.Contains("Resolution 1920 x 1080", GUILayout.Drawn);
        Run("click CONFIG");
        // The config items follow the earlier labels and start at index 12.
        Assert.Equal(new[] { "Music ON", "VSynch: ON", "FPS: Max", "Show FPS: OFF", "SAVE CONFIG" }, GUILayout.Drawn.GetRange(12, 5));

        AudioSource music = AudioManager.instance.GetComponent<AudioSource>();
        ConfigData data = Config.instance.m_data;
        // An item is clicked by its current label, which shows the state before the click.
        Run("click Music ON");
        Assert.Equal(new[] { 0, 0 }, new[] { data.m_musicVolume, (int)(music.volume * 10) });
        Run("click Music OFF");
        // Music OFF restores level 3, which plays at an audio volume near 0.4 (4 tenths once
        // rounded).
        Assert.Equal(new[] { 3, 4 }, new[] { data.m_musicVolume, (int)(music.volume * 10 + 0.5f) });
        Run("click VSynch: ON");
        Assert.Equal(0, QualitySettings.vSyncCount);
        // Max, then Low, High and Max again.
        List<int> rates = new List<int>();
        // Because clicks use the current label, each loop name is one step behind its result:
        // clicking Max gives 30, Low gives 60 and High gives 1000.
        foreach (string fps in new[] { "Max", "Low", "High" })
        {
            Run("click FPS: " + fps);
            rates.Add(Application.targetFrameRate);
        }
        Assert.Equal(new[] { 30, 60, 1000 }, rates);
        Text fpsText = FPS.instance.GetComponent<Text>();
        // The FPS text starts hidden, and the toggle shows it.
        Assert.False(fpsText.enabled);
        Run("click Show FPS: OFF");
        Assert.True(fpsText.enabled);

        // SAVE CONFIG writes the file, and the second F1 closes the menu, so nothing is drawn.
        Run("click SAVE CONFIG", "press F1");
        Assert.Empty(GUILayout.Drawn);
        Boot();
        Run("wait 1");
        data = Config.instance.m_data;
        // After the reboot the saved vsync and FPS settings come back, and vsync is applied off
        // again.
        Assert.Equal(new[] { false, true }, new[] { data.m_vsynch, data.m_showFps });
        Assert.Equal(0, QualitySettings.vSyncCount);
    }

    [Fact]
    public void DevModeConfigCyclesRaidsKeepsARaidTimeOnItsGridAndTogglesTheTakedownDrop()
    {
        Boot();
        Run("wait 5", "press LeftShift+LeftControl+F1");
        // Shift+Ctrl+F1 opens the menu with dev mode on, which adds the raid items to the config
        // section.
        Assert.True(Config.DevMode);
        Run("click CONFIG");
        // A slider shows in Drawn as "slider:" plus its value; the raid items start at index 6.
        Assert.Equal(new[] { "Raids count 1", "Raid time: 4 min", "slider:4", "Counter takedown drop: NO", "SAVE CONFIG" }, GUILayout.Drawn.GetRange(6, 5));

        ConfigData data = Config.instance.m_data;
        List<int> counts = new List<int>();
        for (int i = 0; i < 4; i++)
        {
            // Clicked by the current count, 1 becomes 3, then 5, then 9, and 9 wraps to 1.
            Run("click Raids count " + data.m_raidsCount);
            counts.Add(data.m_raidsCount);
        }
        Assert.Equal(new[] { 3, 5, 9, 1 }, counts);
        Run("click Counter takedown drop: NO");
        Assert.True(data.m_counterTakedownDrop);

        // A raw value snaps down to the 0.1 grid; a value on the grid keeps it frame after frame.
        GUILayout.SetSlider(0, 2.37f);
        Run("wait 1");
        // 2.37 snaps down to 2.3 on the next frame, compared to 4 decimals.
        Assert.Equal(2.3f, data.m_raidTime, 4);
        // 1.3 is already on the grid, so 60 frames of snapping must leave it at 1.3 rather than
        // one step lower, and the label shows the same value.
        GUILayout.SetSlider(0, 1.3f);
        Run("wait 60");
        Assert.Equal(1.3f, data.m_raidTime, 4);
        Assert.Contains("Raid time: 1.3 min", GUILayout.Drawn);
    }

    [Fact]
    public void DevModeGameItemsSteerTheRunningLevelAndFinishItWithSuccess()
    {
        ToLevel();
        Run("press LeftShift+LeftControl+F1", "click GAME");
        // Dev mode's GAME section starts with the water meter toggle and the level slider at 0,
        // shown as Level 1.
        Assert.Equal(new[] { "Water meter  ON", "Level 1", "slider:0" }, GUILayout.Drawn.GetRange(3, 3));
        Run("click Water meter  ON");
        Assert.False(WaterMeter.instance.IsActive());

        // With the waves off the sea heads for the forced level, snapped down to its 0.2 grid.
        GUILayout.SetSlider(0, 4.6f);
        // Slider 0 is the level and slider 1 the forced sea level; clicking Waves ON turns the
        // waves off.
        GUILayout.SetSlider(1, -2.5f);
        Run("click Waves ON", "wait 1");
        // 4.6 drops to level index 4, shown as Level 5, and -2.5 snaps down on the 0.2 grid to
        // -2.6.
        Assert.Equal(new[] { "Level 5", "slider:4" }, GUILayout.Drawn.GetRange(4, 2));
        Assert.Equal(4, Game.m_progression.m_level);
        Assert.False(WaveGenerator.m_enabled);
        Assert.Equal(-2.6f, WaveGenerator.WaterLevelTarget, 4);
        Run("click Force big wave", "wait 1");
        // The big wave sets the target to 5.
        Assert.Equal(5.0f, WaveGenerator.WaterLevelTarget);

        // 200 frames let the level end and the ending page open.
        Run("click Finish with success", "wait 200");
        Assert.Equal(new[] { "PageEnding" }, OpenPages());
        Assert.True(Game.m_progression.m_levelSuccessful);
    }

    [Fact]
    public void DevModeFinishWithFailureEndsTheLevelLost()
    {
        ToLevel();
        Run("press LeftShift+LeftControl+F1", "click GAME", "click Finish with failure", "wait 200");
        Assert.Equal(new[] { "PageEnding" }, OpenPages());
        Assert.False(Game.m_progression.m_levelSuccessful);
    }

    static bool ContinueShown()
    {
        return PageMessage.instance.transform.Find("ButtonContinue").gameObject.activeSelf;
    }

    [Fact]
    public void AMessageShowsOnTopTimesOutIntoItsCallbackAndClosesOnA()
    {
        ToMenu();
        List<string[]> seen = new List<string[]>();
        int closes = 0;
        // The timeout callback records which pages are open when it runs; the close callback
        // counts closes.
        PageMessage.Show("Saved!", new PageMessage.Options { m_timeout = 0.5f, m_timeoutCallback = () => seen.Add(OpenPages()), m_closeCallback = () => closes++ });
        // The 0.5 s timeout is 30 frames, so at 25 the message is still over the main page and no
        // callback has run.
        Run("wait 25");
        Assert.Equal(new[] { "PageMain", "PageMessage" }, OpenPages());
        Assert.Equal("Saved!", PageMessage.instance.transform.Find("Text").GetComponent<Text>().text);
        Assert.True(ContinueShown());
        Assert.Empty(seen);
        Run("wait 10");
        // By frame 35 the timeout has fired once, after the message had already left the open
        // pages, and the close callback has run once.
        Assert.Equal(new[] { "PageMain" }, Assert.Single(seen));
        Assert.Equal(1, closes);
        Assert.Equal(new[] { "PageMain" }, OpenPages());

        // With default options there is no timeout: the message is still open after 60 frames, and
        // the A button closes it.
        PageMessage.Show("Hello");
        Run("wait 60");
        Assert.Contains("PageMessage", OpenPages());
        Run("press J1ButtonA");
        Assert.Equal(new[] { "PageMain" }, OpenPages());
    }

    [Fact]
    public void AModalMessageShakesOnABackgroundClickWhereAPlainOneCloses()
    {
        ToMenu();
        PageMessage.Show("Wait", new PageMessage.Options { m_modal = true, m_continueButton = false });
        Run("wait 1");
        Assert.False(ContinueShown());
        Transform page = PageMessage.instance.transform;
        Vector3 rest = page.localPosition;
        // A background click on a modal message does not close it. The page is shaken away from
        // its rest position and is back there 25 frames later.
        PageMessage.instance.OnBackgroundClose();
        Run("wait 5");
        Assert.NotEqual(rest, page.localPosition);
        Run("wait 20");
        Assert.Equal(rest, page.localPosition);
        Assert.Contains("PageMessage", OpenPages());

        // Shown again while open, it keeps the page and takes the new, default options.
        PageMessage.Show("Done");
        PageMessage.instance.OnBackgroundClose();
        Assert.Equal(new[] { "PageMain" }, OpenPages());
    }

    [Fact]
    public void ATruncatedConfigFileKeepsTheDefaultsAndTheGameStarts()
    {
        // The file stops inside the raid time element, so it is not well-formed XML.
        File.WriteAllText(Path.Combine(m_data, "config.cfg"), "<?xml version=\"1.0\"?><ConfigData><m_musicVolume>1</m_musicVolume><m_raidTime>2");
        ToMenu();
        ConfigData data = Config.instance.m_data;
        // Nothing from it is applied, not even the complete music volume of 1. The defaults 3 and
        // 4 stay, with four control entries.
        Assert.Equal(new[] { 3.0f, 4.0f }, new[] { data.m_musicVolume, data.m_raidTime });
        Assert.Equal(4, data.m_controls.Length);
        // Music level 3 gives an audio volume of 0.4, as in the debug-menu test.
        Assert.Equal(0.4f, AudioManager.instance.GetComponent<AudioSource>().volume, 3);
    }
}
