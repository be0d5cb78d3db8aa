using System;
using UnityEngine;

/// <summary>
/// Where the game session is: the level, the raid of the campaign, the level's clock, ark work and
/// result. m_level and m_raid are zero-based.
/// </summary>
[Serializable]
public class Progression
{
    public int m_level = 0;
    public int m_raid = 0;
    public bool m_levelSuccessful = false;
    public bool m_hasQuit = false;
    public int m_arkWork = 0;

    private float m_levelStartTime = 0.0f;

    public string GetLevelName()
    {
        return "Level" + (m_level + 1);
    }

    /// <summary>
    /// m_level is kept: the debug menu sets it before a session.
    /// </summary>
    public void OnStartGameSession()
    {
        m_raid = 0;
    }

    public void OnEndGameSession()
    {
    }

    public void OnStartLevelSession()
    {
        m_arkWork = 0;
        m_levelStartTime = Time.time;
        m_levelSuccessful = false;
        m_hasQuit = false;
    }

    /// <summary>
    /// The result stays: the ending and analytics read it afterwards.
    /// </summary>
    public void OnEndLevelSession()
    {
    }

    public bool IsLastRaid()
    {
        return m_raid >= Config.instance.m_data.m_raidsCount - 1;
    }

    /// <summary>
    /// The share of the raid time gone, 0 to 1, on the scaled clock so that the pause stops it.
    /// </summary>
    public float GetLevelTimeFactor()
    {
        float raidTime = Config.instance.m_data.m_raidTime * 60.0f;
        return Mathf.Clamp01((Time.time - m_levelStartTime) / raidTime);
    }

    /// <summary>
    /// The quarter of the raid time, 0 to 3, and 4 once the time is up.
    /// </summary>
    public int GetLevelTimeStage()
    {
        return (int)(GetLevelTimeFactor() * 4.0f);
    }

    public bool HasFinishedArkWork()
    {
        return GetRemainingArkWork() <= 0;
    }

    public int GetRemainingArkWork()
    {
        return PageGame.instance.m_levelConfig.m_arkWorkScore - m_arkWork;
    }

    /// <summary>
    /// Each active player's place becomes its rank by total score, 0 for the highest; equal scores
    /// share a place.
    /// </summary>
    public void ComputePlayersPlaces()
    {
        PlayerProfile[] profiles = Game.instance.m_playerProfiles;
        foreach (PlayerProfile profile in profiles)
        {
            if (!profile.m_active)
            {
                continue;
            }
            profile.m_placeOld = profile.m_place;
            profile.m_place = 0;
            foreach (PlayerProfile other in profiles)
            {
                if (other.m_active && other.m_totalScore > profile.m_totalScore)
                {
                    profile.m_place++;
                }
            }
        }
    }
}
