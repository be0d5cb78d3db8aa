using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelTests : GameTest
{
    static readonly Vector3 m_arkSpot = new Vector3(0.0f, 0.0f, 7.0f);

    static Item[] Items(ItemType type)
    {
        return Object.FindObjectsOfType<Item>().Where(i => i.m_type == type).ToArray();
    }

    static void Put(Player player, Vector3 position, Vector3 forward)
    {
        player.transform.position = position;
        player.transform.forward = forward;
    }

    /// <summary>
    /// The player steps onto the item and presses the action button.
    /// </summary>
    static void PickUp(Player player, Item item, string button)
    {
        player.transform.position = new Vector3(item.transform.position.x, Mathf.Floor(item.transform.position.y), item.transform.position.z);
        Run("wait 2", "press " + button, "wait 20");
    }

    static object EndMode()
    {
        return Analytics.Events.Last(e => e.Name == "LevelSession").Data["endmode"];
    }

    [Fact]
    public void LevelSessionShowsHelpSpawnsItemsAndLetsAPlayerJoinAndWalk()
    {
        ToMenu();
        Run("press J1ButtonA", "wait 200");
        Assert.Equal(new[] { "PageHelpContinue" }, OpenPages());
        Assert.True(SceneManager.GetSceneByName("Level1").isLoaded);

        Run("press J1ButtonA", "wait 100");
        Assert.Equal(new[] { "PageGame" }, OpenPages());
        LevelConfig level = PageGame.instance.m_levelConfig;
        int wood = ItemsManager.instance.GetAvailableWoodCount();
        int treasure = ItemsManager.instance.GetAvailableTreasureCount();
        Assert.InRange(wood, level.m_minWoodCount, level.m_maxWoodCount - 1);
        Assert.InRange(treasure, level.m_minTreasureCount, level.m_maxTreasureCount - 1);
        Assert.Equal(0, Game.GetActivePlayersCount());

        // Jump joins: the player drops from above a spawner onto the ground or the deck.
        Run("press J1ButtonA", "wait 120");
        Player player = Game.GetPlayer(0);
        Assert.Equal(new List<int> { 0 }, Game.GetActivePlayersList());
        Vector3 start = player.transform.position;
        Assert.Contains(start.x, new[] { -4.0f, -3.0f, -1.0f, 1.0f, 3.0f, 4.0f });
        Assert.Equal(Mathf.Abs(start.x) == 4.0f ? 2.0f : 0.0f, start.y, 1);

        // The first seat moves aligned: the stick's right is the screen's diagonal.
        Run("press J1StickLX=1 30");
        Vector3 moved = player.transform.position - start;
        Assert.True(moved.x > 1.0f);
        Assert.Equal(moved.x, moved.z, 2);
    }

    [Fact]
    public void PlayersPickTreasureBuildTheArkAndPushPullAndCounter()
    {
        Player first = ToLevel();
        PlayerProfile profile = Game.GetPlayerProfile(0);
        Item gold = Items(ItemType.Gold)[0];
        PickUp(first, gold, "J1ButtonA");
        Assert.True(gold == null);
        Assert.Equal(1, profile.m_inventory[(int)ItemType.Gold]);

        Item wood = Items(ItemType.Wood)[0];
        PickUp(first, wood, "J1ButtonA");
        Assert.Same(wood, first.m_carryItem);
        Assert.Equal("Spine", wood.transform.parent.name);
        first.transform.position = m_arkSpot;
        Run("wait 2", "press J1ButtonA", "wait 2");
        Assert.True(wood == null);
        Assert.Null(first.m_carryItem);
        Assert.Equal(1, Game.m_progression.m_arkWork);
        Assert.Equal(1, profile.m_inventory[(int)ItemType.Items]);

        // The second pad's player joins.
        Run("press J2ButtonA", "wait 120");
        Player second = Game.GetPlayer(1);
        Assert.NotNull(second);

        // A push sends the player in front away.
        Put(first, Vector3.zero, Vector3.right);
        Put(second, new Vector3(0.8f, 0.0f, 0.0f), -Vector3.right);
        Run("wait 2", "press J1ButtonA", "wait 30");
        Assert.True(second.transform.position.x > 2.0f);
        Assert.Equal(GFCharacterBase.Stance.Stand, second.m_character.m_stance);

        // A pull drags the other player in; the victim's push in the after-pull window counters
        // and takes the puller down, who keeps the treasure by default.
        Put(first, Vector3.zero, Vector3.right);
        Put(second, new Vector3(0.8f, 0.0f, 0.0f), -Vector3.right);
        Run("wait 2", "press J1ButtonB");
        Assert.True(second.transform.position.x < 0.75f);
        Run("wait 15", "press J2ButtonA");
        Assert.Equal(GFCharacterBase.Stance.Falldown, first.m_character.m_stance);
        Assert.Equal(GFCharacterBase.Stance.Stand, second.m_character.m_stance);
        Assert.Equal(1, profile.m_inventory[(int)ItemType.Gold]);
    }

    [Fact]
    public void TakedownsDropOneTreasureAndCountersOnlyWhenConfigured()
    {
        // Fast start: seat 1 plays on the keyboard, seat 2 on the first pad.
        Boot(fastStart: "Level1");
        Run("wait 60");
        Player first = Game.GetPlayer(0);
        Player second = Game.GetPlayer(1);
        Game.GetPlayerProfile(0).m_inventory[(int)ItemType.Gold] = 2;
        Game.GetPlayerProfile(1).m_inventory[(int)ItemType.Silver] = 2;
        int silver = Items(ItemType.Silver).Length;

        // Pulling again in the after-pull window takes the victim down: one treasure falls out.
        Put(first, Vector3.zero, Vector3.right);
        Put(second, new Vector3(0.8f, 0.0f, 0.0f), -Vector3.right);
        Run("wait 2", "press KeysAction2", "wait 15", "press KeysAction1");
        Assert.Equal(GFCharacterBase.Stance.Falldown, second.m_character.m_stance);
        Assert.Equal(1, Game.GetPlayerProfile(1).m_inventory[(int)ItemType.Silver]);
        Assert.Equal(silver + 1, Items(ItemType.Silver).Length);

        // With the option on, a counter takedown drops one as well.
        Config.instance.m_data.m_counterTakedownDrop = true;
        Run("wait 200");
        Put(first, Vector3.zero, Vector3.right);
        Put(second, new Vector3(0.8f, 0.0f, 0.0f), -Vector3.right);
        Run("wait 2", "press KeysAction2", "wait 15", "press J1ButtonA");
        Assert.Equal(GFCharacterBase.Stance.Falldown, first.m_character.m_stance);
        Assert.Equal(1, Game.GetPlayerProfile(0).m_inventory[(int)ItemType.Gold]);
    }

    [Fact]
    public void SeaRisesDrownsASubmergedPlayerWhoRespawnsAndRefillsSpawnersItReaches()
    {
        ConfigData saved = new ConfigData();
        saved.m_raidTime = 1.0f;
        Application.persistentDataPath = m_data;
        Storage.Save(ref saved, "config.cfg");
        Player player = ToLevel();

        // On the emptied island's ground with two gold coins: the sea refills the spawners just
        // under it as it rises, then covers the player's nose before the time is up.
        Game.GetPlayerProfile(0).m_inventory[(int)ItemType.Gold] = 2;
        ItemsManager.instance.DespawnItems();
        player.transform.position = new Vector3(-8.0f, 0.0f, -6.0f);
        Run("wait 1");
        List<Item> seen = new List<Item>();
        while (!player.IsDead() && Game.m_progression.GetLevelTimeStage() < 4)
        {
            foreach (Item item in Object.FindObjectsOfType<Item>().Except(seen).ToArray())
            {
                Assert.InRange(Water.GetWaterLevel() - Mathf.Floor(item.transform.position.y), 0.39f, 1.01f);
                seen.Add(item);
            }
            Run("wait 1");
        }
        Assert.True(player.IsDead());
        Assert.NotEmpty(seen);
        Assert.InRange(Water.GetWaterLevel(), 1.05f, 2.0f);
        Assert.Equal(0, Game.GetPlayerProfile(0).m_inventory[(int)ItemType.Gold]);
        Assert.Equal(2, Items(ItemType.Gold).Except(seen).Count());

        // Five seconds later a new body drops in at a spawner on the deck, which stays dry until
        // the time is up.
        Run("wait 295");
        Assert.Same(player, Game.GetPlayer(0));
        Run("wait 10");
        Player respawned = Game.GetPlayer(0);
        Assert.NotSame(player, respawned);
        Assert.Equal(-13.0f, respawned.transform.position.z);
        while (Game.m_progression.GetLevelTimeStage() < 4)
        {
            Assert.True(Water.GetWaterLevel() < 2.0f);
            Run("wait 1");
        }
        Assert.False(respawned.IsDead());
    }

    [Fact]
    public void BigWaveFailsTheUnfinishedArkAndTheLastPlankSucceeds()
    {
        ToLevel();
        // A faster sea, as a designer may set it, and the debug menu's forced big wave.
        Object.FindObjectOfType<Water>().m_speed = 3.0f;
        WaveGenerator.m_forceEndFast = true;
        Run("wait 300");
        Assert.Equal(new[] { "PageEnding" }, OpenPages());
        Assert.True(SceneManager.GetSceneByName("Ending").isLoaded);
        Assert.False(SceneManager.GetSceneByName("Level1").isLoaded);
        Assert.False(Game.m_progression.m_levelSuccessful);
        Assert.Equal("fail", EndMode());

        // Back to the menu; the second level session skips the help page.
        Run("press J1ButtonA", "wait 200", "press J1ButtonA", "wait 100");
        Assert.Equal(new[] { "PageGame" }, OpenPages());
        Run("press J1ButtonA", "wait 120");
        Player player = Game.GetPlayer(0);
        Game.m_progression.m_arkWork = PageGame.instance.m_levelConfig.m_arkWorkScore - 1;
        PickUp(player, Items(ItemType.Wood)[0], "J1ButtonA");
        player.transform.position = m_arkSpot;
        Run("wait 2", "press J1ButtonA", "wait 100");
        Assert.Equal(new[] { "PageEnding" }, OpenPages());
        Assert.True(SceneManager.GetSceneByName("Ending").isLoaded);
        Assert.True(Game.m_progression.m_levelSuccessful);
        Assert.Equal("success", EndMode());
    }

    [Fact]
    public void PauseFreezesPlayResumeGoesOnAndQuitLeadsToTheMenu()
    {
        Player player = ToLevel();
        Run("press J1ButtonStart", "wait 5");
        Assert.Equal(new[] { "PageGame", "PagePause" }, OpenPages().OrderBy(n => n));
        Assert.Equal(0.0f, Time.timeScale);
        Assert.True(PageGame.instance.m_pause);

        // Frozen: the stick does nothing, the raid clock stops, and only the pad that paused resumes.
        Vector3 at = player.transform.position;
        float clock = Game.m_progression.GetLevelTimeFactor();
        Run("press J1StickLX=1 30", "press J2ButtonStart", "wait 5");
        Assert.Equal(at, player.transform.position);
        Assert.Equal(clock, Game.m_progression.GetLevelTimeFactor());
        Assert.Contains("PagePause", OpenPages());

        Run("press J1ButtonStart", "wait 5");
        Assert.Equal(new[] { "PageGame" }, OpenPages());
        Assert.Equal(1.0f, Time.timeScale);
        Assert.False(PageGame.instance.m_pause);
        Run("press J1StickLX=1 30");
        Assert.True((player.transform.position - at).magnitude > 1.0f);

        Run("press J1ButtonStart", "wait 5", "press J1ButtonX", "wait 200");
        Assert.Equal("quit", EndMode());
        Assert.Equal(new[] { "PageMain" }, OpenPages());
        Assert.True(SceneManager.GetSceneByName("Menu").isLoaded);
        Assert.False(SceneManager.GetSceneByName("Level1").isLoaded);
    }

    [Fact]
    public void MoveStylesShapeTheStickDirection()
    {
        Boot(fastStart: "Level1");
        Run("wait 60");
        Player player = Game.GetPlayer(0);
        ConfigDataControls controls = Config.instance.m_data.m_controls[0];

        // aligned, smooth, stick H, stick V, expected heading in degrees from +X toward +Z
        (int, int, float, float, float)[] cases =
        {
            (0, 0, 1.0f, 0.3f, 16.7f),  // free
            (0, 1, 1.0f, 0.3f, 0.0f),   // 8D snaps to the axis
            (0, 1, 1.0f, 0.8f, 45.0f),  // 8D snaps to the diagonal
            (1, 0, 1.0f, 0.3f, 61.7f),  // aligned turns it by 45 degrees
            (1, 1, 1.0f, 0.3f, 45.0f),
        };
        foreach ((int aligned, int smooth, float h, float v, float heading) in cases)
        {
            controls.m_moveAligned = aligned;
            controls.m_moveSmooth = smooth;
            player.transform.position = new Vector3(-10.0f, 0.0f, 2.0f);
            Run("press KeysH=" + h + "+KeysV=" + v + " 20", "wait 20");
            Vector3 moved = player.transform.position - new Vector3(-10.0f, 0.0f, 2.0f);
            Assert.Equal(heading, Mathf.Atan2(moved.z, moved.x) * Mathf.Rad2Deg, 0);
        }

        // Cross keeps the axis held before a diagonal, where 8D turns.
        controls.m_moveAligned = 0;
        foreach (int smooth in new[] { 2, 1 })
        {
            controls.m_moveSmooth = smooth;
            Input.SetAxis("KeysH", 1.0f);
            Run("wait 5");
            Vector3 from = player.transform.position;
            Input.SetAxis("KeysV", 1.0f);
            Run("wait 20");
            Input.ReleaseAll();
            Vector3 moved = player.transform.position - from;
            Assert.True(moved.magnitude > 0.8f);
            Assert.Equal(smooth == 2, Mathf.Abs(moved.z) < 0.01f);
            Run("wait 20");
        }
    }

    [Fact]
    public void RaidClockStagesByQuartersAndTheLastRaidIsTheConfiguredCount()
    {
        Boot();
        Run("wait 1");
        ConfigData config = Config.instance.m_data;
        config.m_raidTime = 0.1f;
        Progression progression = new Progression();
        progression.OnStartLevelSession();

        // 6 s raid: a quarter is 90 frames.
        int[] stages = new[] { 89, 2, 88, 2, 88, 2, 88, 2, 100 }.Select(n =>
        {
            PlayerLoop.Step(n);
            return progression.GetLevelTimeStage();
        }).ToArray();
        Assert.Equal(new[] { 0, 1, 1, 2, 2, 3, 3, 4, 4 }, stages);

        Assert.True(progression.IsLastRaid());
        config.m_raidsCount = 3;
        progression.m_raid = 1;
        Assert.False(progression.IsLastRaid());
        progression.m_raid = 2;
        Assert.True(progression.IsLastRaid());
    }

    [Fact]
    public void SpawnItemsShufflesEverySpawnerOnceAndKeepsToTheConfigRanges()
    {
        Boot(fastStart: "Level1");
        Run("wait 2");
        ItemsManager items = ItemsManager.instance;
        LevelConfig level = PageGame.instance.m_levelConfig;

        // Many shuffles of the 30 spawners: a random-comparer sort would throw now and then.
        level.m_minWoodCount = 1;
        level.m_maxWoodCount = 3;
        level.m_minTreasureCount = 0;
        level.m_maxTreasureCount = 1;
        HashSet<int> counts = new HashSet<int>();
        for (int i = 0; i < 1500; i++)
        {
            int before = items.GetAvailableWoodCount();
            items.SpawnItems();
            counts.Add(items.GetAvailableWoodCount() - before);
        }
        Assert.Equal(new[] { 1, 2 }, counts.OrderBy(c => c));

        // More items than spawners: each of the 30 spawners gets exactly one.
        level.m_minWoodCount = level.m_maxWoodCount = level.m_minTreasureCount = level.m_maxTreasureCount = 40;
        Item[] old = Object.FindObjectsOfType<Item>();
        items.SpawnItems();
        Item[] fresh = Object.FindObjectsOfType<Item>().Except(old).ToArray();
        Assert.Equal(30, fresh.Length);
        Assert.Equal(30, fresh.Select(i => new Vector2(i.transform.position.x, i.transform.position.z)).Distinct().Count());
    }
}
