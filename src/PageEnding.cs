using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// End-of-raid page. On success it runs two timed sequences: chests open and show each player's
/// raid loot with badges, then the loot is added to total scores, places are ranked and the camera
/// moves to the winner. On failure it shows the game-over view.
/// </summary>
public class PageEnding : PageBase
{
    public static PageEnding instance;

    //--------------------------------------------------

    private EndChest[] m_chests;
    private int m_sequence;
    private Transform m_spawnRoot;

    //--------------------------------------------------
    
    public PageEnding()
    {
        instance = this;
    }

    //--------------------------------------------------

    public override void OnOpen()
    {
        base.OnOpen();

        // This flag picks the success or failure setup here, the camera in GetCameraName, and the
        // branch in OnContinue.
        bool levelSuccessful = Game.instance.m_progression.m_levelSuccessful;

        // get us some important scene roots
        m_spawnRoot = Game.instance.m_sceneAccess.Find("PlayerSpawners").transform;

        // make players stop looking like shadows
        Game.instance.m_playersLighting = true;

        // clear whatever old stuff could be in stage
        ClearScene();

        // react differently whether the raid was a success or not
        if (levelSuccessful)
            SetupSuccessful();
        else
            SetupUnsuccessful();
    }
    
    //--------------------------------------------------

    public override void OnClose()
    {
        base.OnClose();

        // despawn our players, we'll give them back to the game now
        Game.instance.DespawnPlayers();
    }
    
    //--------------------------------------------------

    public override string GetCameraName()
    {
        return Game.instance.m_progression.m_levelSuccessful ? "CameraSuccess" : "CameraGameOver";
    }
    
    //--------------------------------------------------

    private bool IsCampaign()
    {
        // More than one raid counts as a campaign. A campaign stops after the first sequence until
        // Continue; a single raid goes straight into the second sequence.
        return Config.instance.m_data.m_raidsCount > 1;
    }

    //--------------------------------------------------

    private void SetupSuccessful()
    {
        // spawn final players position
        Game.instance.SpawnPlayers(m_spawnRoot, false);

        // reorganize players place in a ring and setup chests
        SetupPlayers();
        SetupChests();

        // show the final score bar and set it up
        InitScoreBar();
        // The bar is placed at its hidden spot without animation, so ShowScoreBar(true) can slide
        // it in later.
        HideScoreBar(false);

        // make sure sunken pole is hidden
        Game.instance.m_sceneAccess.Find("SunkenPole").gameObject.SetActive(false);

        // start the animation sequence
        m_sequence = 1;

        // select buttons/navigator
        EnableNavigatorAction(0, true); // jump
        // The "fall" action is off here and turned on in SecondSequence only when more raids
        // follow.
        EnableNavigatorAction(1, false); // fall

        // dont show it
        SetNavigatorActive(false);

        StartCoroutine("FirstSequence");
    }
    
    //--------------------------------------------------

    private void SetupUnsuccessful()
    {
        // show Game Over scene
        var over = transform.FindChild("GameOver");
        over.gameObject.SetActive(true);

        // make sure the ark model is hidden
        Game.instance.m_sceneAccess.Find("ArkModel").gameObject.SetActive(false);

        // set the game over sea horizon
        SetHorizon("HorizonGameOver");

        // compute the camera phi, then let the Buoyancy script work
        CameraManager.instance.OnUpdate();
        var water = Camera.main.GetComponent<WaterFloater>();
        water.enabled = true;
        water.Initialize();

        // setup navigator
        EnableNavigatorAction(0, true); // jump
        EnableNavigatorAction(1, false); // fall
        SetNavigatorActive(true);

        // hide score bar
        for (var i = 0; i < Game.PlayersCount; i++)
            ActivateScore(i, false);
    }

    //--------------------------------------------------

    private Transform GetPlayerSpawn(int idx)
    {
        return m_spawnRoot.FindChild("PlayerSpawner" + (idx + 1));
    }

    //--------------------------------------------------

    private Transform GetPlayerChest(int idx)
    {
        return m_spawnRoot.FindChild("Chest" + (idx + 1));
    }

    //--------------------------------------------------

    private void ClearScene()
    {
        for (var i = 0; i < Game.PlayersCount; i++)
        {
            // Destroy removes the player at the end of the frame, so it stays findable for the
            // rest of this frame.
            Destroy(GetPlayerSpawn(i).FindChild("Player").gameObject);
            GetPlayerChest(i).gameObject.SetActive(false);
        }

        transform.FindChild("Bar").gameObject.SetActive(false);
        transform.FindChild("GameOver").gameObject.SetActive(false);
        transform.FindChild("GameFinished").gameObject.SetActive(false);
    }

    //--------------------------------------------------

    private void SetupPlayers()
    {
        // this sets the players at their final position

        var actives = Game.instance.GetActivePlayersList();

        for (var i = 0; i < actives.Count; i++)
        {
            var p = actives[i];
            // Active-player values are used directly as spawn, chest and score slot numbers 0..3.
            var idx = p;

            // find player and reparent him to its spawner!
            var player = Game.instance.GetPlayer(p);
            var spawner = GetPlayerSpawn(idx);
            player.transform.parent = spawner;
            player.SetTransform(spawner, Vector3.zero);
        }
    }

    //--------------------------------------------------

    private void SetupChests()
    {
        // activate player chests and save references

        m_chests = new EndChest[Game.PlayersCount];

        var actives = Game.instance.GetActivePlayersList();

        for (var i = 0; i < actives.Count; i++)
        {
            var p = actives[i];

            var idx = p;
            var chest = GetPlayerChest(idx).gameObject;

            chest.SetActive(true);

            m_chests[idx] = chest.GetComponent<EndChest>();
            m_chests[idx].SetPlayerOwner(p);
        }
    }

    //--------------------------------------------------

    public void ActivateScore(int idx, bool active)
    {
        Transform tr = transform.FindChild("Bar").FindChild("Score" + (idx + 1));
        tr.gameObject.SetActive(active);
    }
    
    //--------------------------------------------------

    public void ActivateScoreCounter(int idx, bool active)
    {
        Transform tr = transform.FindChild("Bar").FindChild("Score" + (idx + 1));
        // The first child of each score slot is the counter; inactive slots keep it hidden.
        tr.GetChild(0).gameObject.SetActive(active);
    }
    
    //--------------------------------------------------

    public void SetScoreColor(int idx, uint color)
    {
        Transform tr = transform.FindChild("Bar").FindChild("Score" + (idx + 1));

        var image = tr.GetComponent<Image>();
        image.color = GFColor.UintToColor(color);
    }

    //--------------------------------------------------

    public void SetScore(int idx, int score, bool animated)
    {
        Transform tr = transform.FindChild("Bar").FindChild("Score" + (idx + 1));

        var counter = tr.GetChild(0).GetComponent<UICounter>();
        // Counter speed is fixed here; the second sequence waits on IsReady before going on.
        counter.m_speed = 20f;
        counter.SetValue(score, animated);
    }

    //--------------------------------------------------

    private IEnumerator FirstSequence()
    {
        // move lids (please show them, we're going to open them!)
        MoveChestLids();

        // wait till all chests have spawned its treasures
        while (!HaveAllFinishedSpawningTreasures())
            yield return new WaitForSeconds(0.1f);

        // give a small break so players can enjoy the chest a bit
        yield return new WaitForSeconds(0.5f);

        // show how much treasure each player got
        ShowScoreBar(true);
        
        yield return new WaitForSeconds(0.3f);

        // give treasure badges, one by one!

        for (var i = 0; i < Game.instance.GetActivePlayersCount(); i++)
        {
            GiveTreasureBadge(i);
            yield return new WaitForSeconds(0.5f);
        }

        // campaing mode? you can continue instead!
        if (IsCampaign())
        {
            yield return new WaitForSeconds(1.0f);
            SetNavigatorActive(true);
        }
        // single raid? we have to do a little bit more!
        else
        {
            // Set before the chained start so that a later Continue takes the finishing branch
            // rather than starting this sequence again.
            m_sequence = 2;
            StartCoroutine("SecondSequence");
        }
    }

    //--------------------------------------------------
    
    private IEnumerator SecondSequence()
    {
        // hide sequence creates: score badges and score bar position to center
        if (IsCampaign())
        {
            HideBadges();
            HideScoreBar(true);
        }

        // push all chest treasures into the players' pockets
        FlushAllTreasures();

        // refresh the score board positions, again, to give room for
        // the raid loot and total count
        if (IsCampaign())
        {
            yield return new WaitForSeconds(1.0f);
            ShowScoreBar(true);
            SetScoreBarFromChests(false);
            ActivateScoreCounters(true);
        }

        // oh look, we forgot to compute the players NEW OVERALL SCORES!
        // lets refresh the scores, we'll be counting those loot UP NOW
        UpdateChestScoresWithRaidLoot();

        // animate the score board
        if (IsCampaign())
            SetScoreBarFromChests(true);

        // wait till chests finish animation and all the scores play its own animation
        while (!HaveAllFinishedFlushingTreasures() || !AreAllScoresReady())
            yield return new WaitForSeconds(0.1f);

        // give a little break to enjoy scores
        yield return new WaitForSeconds(0.5f);

        // now make the computation of players ranks places!!
        Game.instance.m_progression.ComputePlayersPlaces();

        yield return new WaitForSeconds(0.3f);

        // campaign mode? first let's give a winner badge
        if (IsCampaign())
        {
            GiveCampaignWinnerBadge();
            yield return new WaitForSeconds(0.5f);
        }

        // place the camera focus on the winner
        FocusOnWinner();

        // "Fall" (continue to the next raid) is offered only when more raids remain.
        if (!Game.instance.m_progression.IsLastRaid())
            EnableNavigatorAction(1, true);

        SetNavigatorActive(true);
    }
    
    //--------------------------------------------------

    private void MoveChestLids()
    {
        for (var i = 0; i < m_chests.Length; i++)
        {
            var chest = m_chests[i];
            if (!chest)
                continue;

            // Each lid gets a random value in 0.1..0.7, so the chests do not open in step.
            chest.MoveLid(Random.Range(0.1f, 0.7f));
        }
    }
    
    //--------------------------------------------------

    private bool HaveAllFinishedSpawningTreasures()
    {
        bool done = true;

        for (var i = 0; i < m_chests.Length; i++)
        {
            var chest = m_chests[i];
            if (!chest)
                continue;

            done = done && chest.HasFinishedSpawningTreasures();
        }

        return done;
    }

    //--------------------------------------------------
    
    private void FlushAllTreasures()
    {
        for (var i = 0; i < m_chests.Length; i++)
        {
            var chest = m_chests[i];
            if (!chest)
                continue;

            chest.FlushTreasures();
        }
    }
    
    //--------------------------------------------------

    private bool HaveAllFinishedFlushingTreasures()
    {
        bool done = true;

        for (var i = 0; i < m_chests.Length; i++)
        {
            var chest = m_chests[i];
            if (!chest)
                continue;

            done = done && chest.HasFinishedFlushingTreasures();
        }

        return done;
    }

    //--------------------------------------------------

    private void HideScoreBar(bool animated)
    {
        var score = transform.FindChild("Bar");

        if (!animated)
            score.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, -50.0f);
        else
            score.GetComponent<Animation>().Play("ScoreBarHide");
    }

    //--------------------------------------------------

    private void ShowScoreBar(bool animated)
    {
        var score = transform.FindChild("Bar");

        if (!animated)
            score.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 190.0f);
        else
            score.GetComponent<Animation>().Play("ScoreBarShow");
    }

    //--------------------------------------------------

    private void ActivateScoreCounters(bool active)
    {
        for (var i = 0; i < Game.PlayersCount; i++)
            ActivateScoreCounter(i, active && Game.instance.IsPlayerActive(i));
    }

    //--------------------------------------------------

    private void InitScoreBar()
    {
        transform.FindChild("Bar").gameObject.SetActive(true);

        for (var i = 0; i < Game.PlayersCount; i++)
        {
            ActivateScore(i, Game.instance.IsPlayerActive(i));
            ActivateScoreCounter(i, false);
            HideBadge(i);
            SetScore(i, 0, false);
        }

        SetScoreBarColors();
        SetScoreBarFromChests();
    }

    //--------------------------------------------------

    private void SetScoreBarColors()
    {
        var actives = Game.instance.GetActivePlayersList();
        
        for (var i = 0; i < actives.Count; i++)
        {
            var p = actives[i];
            var idx = p;

            uint color = Game.instance.GetPlayerProfile(p).GetColor();
            SetScoreColor(idx, color);
        }
    }

    //--------------------------------------------------

    private void SetScoreBarFromChests(bool animated = false)
    {
        var actives = Game.instance.GetActivePlayersList();

        for (var i = 0; i < actives.Count; i++)
        {
            var p = actives[i];
            var idx = p;

            int score = Game.instance.GetPlayerProfile(p).m_totalScore;
            SetScore(idx, score, animated);
        }
    }

    //--------------------------------------------------

    private void SetScoreBarFromChestsTreasures(bool animated = false)
    {
        var actives = Game.instance.GetActivePlayersList();

        for (var i = 0; i < actives.Count; i++)
        {
            var p = actives[i];
            var idx = p;

            int score = m_chests[idx].m_treasureValue;
            SetScore(idx, score, animated);
        }
    }

    //--------------------------------------------------

    private void UpdateChestScoresWithRaidLoot()
    {
        var actives = Game.instance.GetActivePlayersList();

        for (var i = 0; i < actives.Count; i++)
        {
            var p = actives[i];

            // store redeemed treasure value into profile!
            int score = Game.instance.GetPlayerProfile(p).GetTreasureScore();
            Game.instance.GetPlayerProfile(p).m_totalScore += score;
        }
    }

    //--------------------------------------------------

    private bool AreAllScoresReady()
    {
        var actives = Game.instance.GetActivePlayersList();

        for (var i = 0; i < actives.Count; i++)
        {
            var p = actives[i];
            var idx = p;

            Transform score = transform.FindChild("Bar").FindChild("Score" + (idx + 1));

            var counter = score.GetChild(0).GetComponent<UICounter>();
            if (!counter.IsReady())
                return false;
        }

        return true;
    }

    //--------------------------------------------------

    private void HideBadge(int i)
    {
        Transform bar = transform.FindChild("Bar").FindChild("Score" + (i + 1)).FindChild("Badge");
        bar.gameObject.SetActive(false);
    }

    //--------------------------------------------------

    private void ShowBadge(int i, string name, string title, int value, bool hasValue, bool aboveBar = false)
    {
        Transform score = transform.FindChild("Bar").FindChild("Score" + (i + 1)).FindChild("Badge");
        score.gameObject.SetActive(true);

        // setup badge
        var image = score.GetComponent<Image>();
        image.sprite = Resources.Load<Sprite>("Badges/Badge" + name);
        score.FindChild("Title").GetComponent<TextMeshProUGUI>().text = title;
        score.FindChild("Value").GetComponent<TextMeshProUGUI>().text = hasValue ? value.ToString() : string.Empty;
        score.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, aboveBar ? -9 : -52);
    }

    //--------------------------------------------------

    private void GiveTreasureBadge(int orderedBadgeIndex)
    {
        var actives = Game.instance.GetActivePlayersSortedByTreasureList();
        var p = actives[orderedBadgeIndex];

        // badge getter data
        var profile  = Game.instance.GetPlayerProfile(p);
        int idx      = profile.m_id;
        int score    = profile.GetTreasureScore();
        int position = orderedBadgeIndex;

        // begger if this is the player with least treasure among several players
        // or if this player has found nothing
        bool begger    = orderedBadgeIndex == 0 && actives.Count > 1 || score == 0;

        // looters if this is the player that got most treasure and is not a beggar
        bool looter    = orderedBadgeIndex == (actives.Count - 1) && !begger;

        // check if by any chance the looter has exactly the same score as the player
        // above it
        if (looter && orderedBadgeIndex > 0)
        {
            var pAbove = actives[orderedBadgeIndex - 1];
            var profileAbove = Game.instance.GetPlayerProfile(pAbove);

            // A tie with the next lower player gives no looter; the badge drops one position, to
            // the neighbour's title. For example, with four players, index 3 tied becomes KEEPER.
            if (score == profileAbove.GetTreasureScore())
            {
                looter = false;
                position--;
            }
        }

        // get the correct sprite and title/text
        string[] posNames = { "BEGGAR", "FINDER", "KEEPER", "LOOTER" };
        // The looter check comes first, so a player flagged as both shows as looter; with the
        // check above, that can't happen.
        string badgeName = looter ? "Looter" : begger ? "Begger" : "Default";
        // posNames is indexed by position, so at most four active players fit. A non-campaign
        // looter is labelled WINNER.
        string badgeText = looter ? (IsCampaign() ? posNames[3] : "WINNER") : begger ? posNames[0] : posNames[position];

        // show badge!
        ShowBadge(idx, badgeName, badgeText, score, true);
    }

    //--------------------------------------------------

    private void GiveCampaignWinnerBadge()
    {
        var actives = Game.instance.GetActivePlayersSortedList();
        // The campaign winner is taken as the first entry of the sorted list.
        var p = actives[0];
        var idx = p;
        ShowBadge(idx, "Raider", "WINNER", 0, false, true);
    }

    //--------------------------------------------------

    private void HideBadges()
    {
        for (var i = 0; i < Game.PlayersCount; i++)
            HideBadge(i);
    }

    //--------------------------------------------------

    private void PlayReorderedPlayersFX()
    {
        // play a splash FX near the player spawns which are going to fly away, just to show them
        // this is process used after the second sequence, when the players are reordered
        // so there are some who earn more points than others

        var actives = Game.instance.GetActivePlayersList();

        for (var i = 0; i < actives.Count; i++)
        {
            var p = actives[i];
            var idx = p;

            if (Game.instance.GetPlayerProfile(p).m_place != Game.instance.GetPlayerProfile(p).m_placeOld)
                GetPlayerSpawn(idx).FindChild("FX").GetComponent<ParticleSystem>().Play(true);
        }
    }

    //--------------------------------------------------

    private void HideReorderedPlayers()
    {
        // Players whose place changed are moved 100 units below the origin, out of sight.
        for (var i = 0; i < Game.PlayersCount; i++)
            if (Game.instance.IsPlayerActive(i) && Game.instance.GetPlayerProfile(i).m_place != Game.instance.GetPlayerProfile(i).m_placeOld)
                Game.instance.GetPlayer(i).transform.position = -Vector3.up * 100f;
    }

    //--------------------------------------------------

    private void ReorderPlayers()
    {
        // reorganize scene players, scores and chests to match the new ordering of the players

        SetupPlayers();

        // Spawns must be reassigned before scores and chests so that all three use the same slot
        // numbering.
        SetScoreBarFromChests();
        SetScoreBarColors();
        
        SetupChests();
    }

    //--------------------------------------------------

    private void ShowReorderedPlayers()
    {
        // does nothing...
    }

    //--------------------------------------------------

    private void SetFocusOnPlayer(int idx)
    {
        // move the camera and animate it
        int num = idx+1;
        // idx is the 0-based player slot; the scene objects for it are numbered 1..4.
        SetCamera("CameraFocus" + num, 0.5f, GFCurve.EasyOut3);

        // get the relative players stage focus root
        Transform focus = Game.instance.m_sceneAccess.Find("PlayersFocus" + num).transform;

        // change spawns positions to match the winner spawn point and new ring formation setup
        for (var i = 0; i < Game.PlayersCount; i++)
        {
            var ext_spawn = focus.FindChild("PlayerSpawn" + (i + 1));
            // Each spawner and chest is moved onto the focus layout's matching point, so players
            // are kept in a ring around the winner.
            GetPlayerSpawn(i).position = ext_spawn.position;
            GetPlayerSpawn(i).rotation = ext_spawn.rotation;
            
            var ext_chest = focus.FindChild("Chest" + (i + 1));
            GetPlayerChest(i).position = ext_chest.position;
            GetPlayerChest(i).rotation = ext_chest.rotation;
        }

        // change the sea to match reformation and camera target onto the winner
        SetHorizon("HorizonFocus" + num);
        SetWater("WaterFocus" + num);
    }

    //--------------------------------------------------

    private void FocusOnWinner()
    {
        // different winner for multiple and single raid sessions
        int idx;
        if (IsCampaign())
        {
            var actives = Game.instance.GetActivePlayersSortedList();
            var p = actives[0];
            idx = p;
        }
        else
        {
            // A single raid has no ranking by totals; its winner is the last entry of the
            // ascending treasure list, the most treasure.
            var actives = Game.instance.GetActivePlayersSortedByTreasureList();
            var p = actives[actives.Count - 1];
            idx = p;
        }

        SetFocusOnPlayer(idx);

        // in a campaign, show the game finished text if it matches last raid
        if (Game.instance.m_progression.IsLastRaid())
        {
            var final = transform.FindChild("GameFinished");
            final.gameObject.SetActive(true);
        }
    }

    //--------------------------------------------------

    private void SetHorizon(string targetName)
    {
        Transform horiz = Game.instance.m_sceneAccess.Find("Horizon").transform;
        Transform targ = Game.instance.m_sceneAccess.Find(targetName).transform;

        horiz.position = targ.position;
        horiz.rotation = targ.rotation;
        horiz.localScale = targ.localScale;
    }

    //--------------------------------------------------

    private void SetWater(string targetName)
    {
        Transform horiz = Game.instance.m_sceneAccess.Find("WaterMenu").transform;
        Transform targ = Game.instance.m_sceneAccess.Find(targetName).transform;

        horiz.position = targ.position;
        horiz.rotation = targ.rotation;
        horiz.localScale = targ.localScale;
    }

    //--------------------------------------------------

    public void OnContinue()
    {
        // depending on what we're showing, the action will be different

        if (Game.instance.m_progression.m_levelSuccessful)
            if (m_sequence == 1)
            {
                m_sequence = 2;
                // The navigator is hidden while sequence 2 runs; the sequence shows it again at
                // the end.
                SetNavigatorActive(false);
                StartCoroutine("SecondSequence");
            }
            else
            {
                 HideBadges();
                 HideScoreBar(true);

                 if (!Game.instance.m_progression.IsLastRaid())
                     Game.instance.ContinueGameSession();
                 else
                     Game.instance.FinishGameSession();
            }
        else
            Game.instance.FinishGameSession();
    }
}
