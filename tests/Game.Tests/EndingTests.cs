/*
 * Checks the end of a raid by driving the game through typed host commands such as wait and press,
 * using the base class's Boot, ToLevel, Run and OpenPages. Each test puts loot straight into
 * player profiles and ends the raid by calling PageGame's OnArkFinished or OnBigWaveFinished. It
 * then steps frames and reads the result back by the object names the Ending scene builder gives:
 * badge texts and shown flags under PageEnding's Bar, and chest values and lid angles under
 * PlayerSpawners. It also checks totals and places in Game's profiles. The expected scores fit
 * Silver counting 1, Gold 3 and Diamond 10 per item.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class EndingTests : GameTest
{
    /// <summary>
    /// "TITLE value" of the badge over a seat's score slot, or "-" when it is not shown.
    /// </summary>
    static string Badge(int seat)
    {
        Transform badge = PageEnding.instance.transform.Find("Bar/Score" + (seat + 1) + "/Badge");
        if (!badge.gameObject.activeInHierarchy)
        {
            return "-";
        }
        return badge.Find("Title").GetComponent<TextMeshProUGUI>().text + " " + badge.Find("Value").GetComponent<TextMeshProUGUI>().text;
    }

    static string[] Badges()
    {
        return Enumerable.Range(0, 4).Select(Badge).ToArray();
    }

    static int[] ChestValues()
    {
        Transform spawners = Game.m_sceneAccess.Find("PlayerSpawners").transform;
        return Enumerable.Range(1, 4).Select(i => spawners.Find("Chest" + i).GetComponent<EndChest>().m_treasureValue).ToArray();
    }

    /// <summary>
    /// Rounds each lid's local x rotation to whole degrees, so a lid stopping at 89.7 still reads
    /// 90 and a closed lid reads 0.
    /// </summary>
    static int[] LidAngles()
    {
        Transform spawners = Game.m_sceneAccess.Find("PlayerSpawners").transform;
        return Enumerable.Range(1, 4).Select(i => Mathf.RoundToInt(spawners.Find("Chest" + i + "/Model/Lid").localRotation.eulerAngles.x)).ToArray();
    }

    static int[] Totals()
    {
        return Game.m_playerProfiles.Select(p => p.m_totalScore).ToArray();
    }

    static bool Shown(string name)
    {
        return PageEnding.instance.transform.Find(name).gameObject.activeSelf;
    }

    /// <summary>
    /// Allows a distance of up to 0.01, so a camera that stops a float's width from the target
    /// still passes.
    /// </summary>
    static void AssertCameraAt(string name)
    {
        Vector3 target = Game.m_sceneAccess.Find(name).transform.position;
        Assert.True((Camera.main.transform.position - target).magnitude < 0.01f, Camera.main.transform.position + " != " + target);
    }

    /// <summary>
    /// Overwrites the profile's inventory slot for that item type, replacing any loot there. No
    /// item is placed in the world.
    /// </summary>
    static void GiveLoot(int seat, ItemType type, int count)
    {
        Game.GetPlayerProfile(seat).m_inventory[(int)type] = count;
    }

    [Fact]
    public void AFinishedArkFillsTheChestsGivesBadgesAndTotalsFocusesOnTheWinnerAndContinueGoesToTheMenu()
    {
        ToLevel();
        // The second pad's A press puts seat 1 into play, so two seats take part in the ending.
        Run("press J2ButtonA", "wait 10");
        GiveLoot(0, ItemType.Silver, 2);
        GiveLoot(1, ItemType.Gold, 1);
        GiveLoot(1, ItemType.Diamond, 1);
        // Ends the raid as a finished ark without playing the level out.
        PageGame.instance.OnArkFinished();
        Run("wait 60");
        Assert.Equal(new[] { "PageEnding" }, OpenPages());
        Assert.Equal("PlayerSpawner2", Game.GetPlayer(1).transform.parent.name);

        // The two players' lids swing up to 90 degrees while the treasures drop in, and back down once flushed.
        Run("wait 60");
        // Only the two seats in play hold loot, so only their lids open. 60 frames into the
        // ending, both stand at 90.
        Assert.Equal(new[] { 90, 90, 0, 0 }, LidAngles());
        Run("wait 340");
        Assert.Equal(new[] { 0, 0, 0, 0 }, LidAngles());
        // Seat 0's 2 Silver make 2, and seat 1's Gold plus Diamond make 13. The higher total takes
        // place 0 and WINNER, the other takes BEGGAR, and the camera ends at seat 1's
        // CameraFocus2.
        Assert.Equal(new[] { 2, 13, 0, 0 }, ChestValues());
        Assert.Equal(new[] { "BEGGAR 2", "WINNER 13", "-", "-" }, Badges());
        Assert.Equal(new[] { 2, 13, 0, 0 }, Totals());
        Assert.Equal(new[] { 1, 0 }, Game.m_playerProfiles.Take(2).Select(p => p.m_place));
        AssertCameraAt("CameraFocus2");
        Assert.True(Shown("GameFinished"));

        Run("press J1ButtonA", "wait 100");
        Assert.Equal(new[] { "PageMain" }, OpenPages());
        // The menu is seen from its own camera, not from the ending's last pose.
        Assert.Equal(new Vector3(0.0f, 2.0f, -8.0f), Camera.main.transform.position);
    }

    [Fact]
    public void InACampaignContinueCountsTheTotalsThenStartsTheNextRaid()
    {
        ToLevel();
        // Two raids make this a campaign. The first Continue counts the totals, and the second
        // starts raid 1.
        Config.instance.m_data.m_raidsCount = 2;
        GiveLoot(0, ItemType.Gold, 2);
        PageGame.instance.OnArkFinished();
        Run("wait 300");
        Assert.Equal(new[] { "LOOTER 6", "-", "-", "-" }, Badges());
        // 2 Gold show as 6 on the badge, but the total stays 0 until Continue adds it.
        Assert.Equal(0, Game.GetPlayerProfile(0).m_totalScore);

        Run("press J1ButtonA", "wait 300");
        Assert.Equal(6, Game.GetPlayerProfile(0).m_totalScore);
        Assert.Equal(6, PageEnding.instance.transform.Find("Bar/Score1/Counter").GetComponent<UICounter>().m_value);
        // After the count, the badge keeps its title and shows no value.
        Assert.Equal("WINNER ", Badge(0));
        AssertCameraAt("CameraFocus1");
        Assert.False(Shown("GameFinished"));

        Run("press J1ButtonA", "wait 100");
        Assert.Equal(new[] { "PageGame" }, OpenPages());
        Assert.Equal(1, Game.m_progression.m_raid);
        Assert.Equal(6, Game.GetPlayerProfile(0).m_totalScore);
        // The next raid keeps the total of 6 but starts the treasure score again from 0.
        Assert.Equal(0, Game.GetPlayerProfile(0).GetTreasureScore());
    }

    [Fact]
    public void ABigWaveBeforeTheArkIsDoneShowsGameOverAndContinueGoesToTheMenu()
    {
        ToLevel();
        // With the ark fully worked, the big wave does not end the raid, so the game page stays
        // open.
        Game.m_progression.m_arkWork = PageGame.instance.m_levelConfig.m_arkWorkScore;
        PageGame.instance.OnBigWaveFinished();
        Run("wait 30");
        Assert.Equal(new[] { "PageGame" }, OpenPages());

        Game.m_progression.m_arkWork = 0;
        PageGame.instance.OnBigWaveFinished();
        Run("wait 100");
        Assert.Equal(new[] { "PageEnding" }, OpenPages());
        // Game over hides the score bar and the ark model. It also turns on the camera's
        // WaterFloater, which the Ending builder leaves disabled.
        Assert.True(Shown("GameOver"));
        Assert.False(Shown("Bar"));
        Assert.False(Game.m_sceneAccess.Find("ArkModel").activeSelf);
        Assert.True(Camera.main.GetComponent<WaterFloater>().enabled);

        Run("press J1ButtonA", "wait 100");
        Assert.Equal(new[] { "PageMain" }, OpenPages());
    }

    [Fact]
    public void FastStartIntoTheLevelPlaysItWithTwoPlayers()
    {
        Boot(fastStart: "Level1");
        Run("wait 5");
        Assert.Equal(new[] { "PageGame" }, OpenPages());
        Assert.Equal(new[] { 0, 1 }, Game.GetActivePlayersList());
        Assert.True(Game.GetPlayer(1).gameObject.activeInHierarchy);
        Assert.NotEmpty(Object.FindObjectsOfType<Item>());
        Assert.Equal(0, Game.m_progression.m_level);
    }

    [Fact]
    public void FastStartIntoTheEndingShowsFourPlayersDebugLoot()
    {
        Boot(fastStart: "Ending");
        Run("wait 400");
        Assert.Equal(new[] { "PageEnding" }, OpenPages());
        Assert.Equal(4, Game.GetActivePlayersCount());
        Assert.True(Game.m_progression.m_levelSuccessful);
        // Each chest ends holding its seat's debug treasure score.
        Assert.Equal(Game.m_playerProfiles.Select(p => p.GetTreasureScore()), ChestValues());
        Assert.Equal(new[] { "FINDER 11", "WINNER 15", "KEEPER 13", "BEGGAR 7" }, Badges());
        Assert.Equal(0, Game.m_progression.m_level);
    }

    [Fact]
    public void BadgesGoToEmptyHandsAndTiesAndAChestHoldsFortyTreasures()
    {
        Boot(fastStart: "Ending");
        Run("wait 1");
        foreach (PlayerProfile profile in Game.m_playerProfiles)
        {
            // Empties the debug loot, so only seats 2 and 3 hold treasure.
            System.Array.Clear(profile.m_inventory, 0, profile.m_inventory.Length);
        }
        GiveLoot(2, ItemType.Silver, 40);
        GiveLoot(3, ItemType.Diamond, 4);
        // A seed under which a shuffle by List.Sort with a random comparer throws on 40 items.
        UnityEngine.Random.InitState(248);
        Run("wait 1200");
        // 40 Silver at 1 each and 4 Diamond at 10 each both make 40. The two seats tie for KEEPER,
        // and the empty seats are BEGGAR 0.
        Assert.Equal(new[] { 0, 0, 40, 40 }, ChestValues());
        Assert.Equal(new[] { "BEGGAR 0", "BEGGAR 0", "KEEPER 40", "KEEPER 40" }, Badges());
        Assert.True(Shown("GameFinished"));
    }

    [Fact]
    public void PlacesRankActiveSeatsByTotalWithTiesSharingAndKeepTheOldPlace()
    {
        Boot();
        // Seat 1 is inactive, so its place stays 7. Of the others, 9 ranks 0 and the two 5s share
        // place 1. Each active seat's old place becomes the previous 7, while the inactive seat's
        // m_placeOld is left at 0.
        int[] totals = { 5, 99, 9, 5 };
        for (int i = 0; i < 4; i++)
        {
            PlayerProfile profile = Game.GetPlayerProfile(i);
            profile.m_active = i != 1;
            profile.m_totalScore = totals[i];
            profile.m_place = 7;
        }
        Game.m_progression.ComputePlayersPlaces();
        Assert.Equal(new[] { 1, 7, 0, 1 }, Game.m_playerProfiles.Select(p => p.m_place));
        Assert.Equal(new[] { 7, 0, 7, 7 }, Game.m_playerProfiles.Select(p => p.m_placeOld));
        // The sorted list holds only the three active seats, with seat 2 and its top total of 9
        // first.
        Assert.Equal(2, Game.GetActivePlayersSortedList()[0]);
        Assert.Equal(3, Game.GetActivePlayersSortedList().Count);
    }
}
