/*
 * Boots the game through GameTest and checks the intro: a config saved before boot is loaded, the
 * logo page gives way to the main menu with its music, and an early key press is ignored while a
 * later one skips ahead.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartupTests : GameTest
{
    [Fact]
    public void SavedConfigIsAppliedAndTheIntroLeadsToTheMenuWithItsMusic()
    {
        ConfigData saved = new ConfigData();
        saved.m_musicVolume = 1;
        // The save must land in the test's data folder before Boot, so that startup reads it back.
        Application.persistentDataPath = m_data;
        Storage.Save(ref saved, "config.cfg");

        Boot();
        Run("wait 30");
        Assert.Equal(new[] { "PageLogo" }, OpenPages());
        Assert.Equal(1, Config.instance.m_data.m_musicVolume);

        Run("wait 300");
        Assert.Equal(new[] { "PageMain" }, OpenPages());
        Assert.True(SceneManager.GetSceneByName("Menu").isLoaded);
        AudioSource music = AudioManager.instance.GetComponent<AudioSource>();
        Assert.True(music.isPlaying);
        Assert.Equal(0.1f, music.volume, 3);
    }

    [Fact]
    public void APressSkipsTheIntroButNotInItsFirstHalfSecond()
    {
        Boot();
        // The intro's clock starts once the fade in is over, about half a second in.
        Run("wait 40", "press Return", "wait 20");
        Assert.Equal(new[] { "PageLogo" }, OpenPages());

        // Well before the two-second time-out would get there.
        Run("wait 20", "press Return", "wait 80");
        Assert.Equal(new[] { "PageMain" }, OpenPages());
    }
}
