/*
 * Collects play statistics and sends them as Unity Analytics custom events. An app summary and
 * avatar use counts are sent when the app ends, and a LevelSession event at the end of each level.
 * Game drives it through OnInit, the session hooks and OnDone. OnInit must run first, because it
 * records the app start time and sizes the avatar counters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class GameAnalytics : MonoBehaviourSingleton<GameAnalytics>
{
    /// <summary>
    /// Set by Game after each scene load, in whole seconds.
    /// </summary>
    [NonSerialized] public int m_loadTime;
    int m_levelsCount;
    int[] m_avatarsUses;

    float m_levelSessionTime;
    float m_gameSessionTime;
    float m_appSessionTime;

    public void OnInit()
    {
        m_appSessionTime = Time.time;
        // One counter per avatar, indexed by the profile's avatar index.
        m_avatarsUses = new int[Game.instance.m_avatars.Length];
    }

    public void OnDone()
    {
        // Send analytics event
        float duration = (Time.time - m_appSessionTime) / 60.0f;
        Analytics.CustomEvent(
            "AppSession",
            new Dictionary<string, object>
            {
                { "version", Application.version + " " + Config.instance.BuildName },
                { "quality", QualitySettings.GetQualityLevel() },
                { "levels", m_levelsCount },
                { "duration", duration }
            }
        );

        Analytics.CustomEvent(
            "Avatars1",
            new Dictionary<string, object>
            {
                { "a01", GetAvatarUses(1) },
                { "a02", GetAvatarUses(2) },
                { "a03", GetAvatarUses(3) },
                { "a04", GetAvatarUses(4) },
                { "a05", GetAvatarUses(5) },
                { "a06", GetAvatarUses(6) },
                { "a07", GetAvatarUses(7) },
                { "a08", GetAvatarUses(8) },
                { "a09", GetAvatarUses(9) },
                { "a10", GetAvatarUses(10) }
            }
        );

        Analytics.CustomEvent(
            "Avatars2",
            new Dictionary<string, object>
            {
                { "a11", GetAvatarUses(11) },
                { "a12", GetAvatarUses(12) },
                { "a13", GetAvatarUses(13) },
                { "a14", GetAvatarUses(14) },
                { "a15", GetAvatarUses(15) }
            }
        );
    }

    int GetAvatarUses(int a)
    {
        // a is one-based, so key a01 reports avatar index 0. Keys beyond the array report 0; with
        // 10 avatars, GetAvatarUses(15) returns 0.
        return (m_avatarsUses.Length >= a) ? m_avatarsUses[a - 1] : 0;
    }

    public void OnStartGameSession()
    {
    }

    public void OnEndGameSession()
    {
    }

    public void OnStartLevelSession()
    {
        m_levelSessionTime = Time.time;
    }

    public void OnEndLevelSession()
    {
        Progression progress = Game.instance.m_progression;

        // Set end game mode
        float duration = (Time.time - m_levelSessionTime) / 60.0f;
        string endMode;
        // Quit levels are not added to the levels count that AppSession sends.
        if (progress.m_hasQuit)
        {
            endMode = "quit";
        }
        else
        {
            endMode = progress.m_levelSuccessful ? "success" : "fail";
            m_levelsCount++;
        }

        // Count score
        int deaths = 0;
        int score = 0;
        int max = 0;
        for (int i = 0; i < Game.PlayersCount; i++)
        {
            // Accumulate
            PlayerProfile player = Game.instance.GetPlayerProfile(i);
            if (player.m_active)
            {
                int s = player.GetTreasureScore();
                score += s;
                max = Mathf.Max(max, s);
                deaths += player.m_deaths;

                // Update avatar distribution
                if (0 <= player.m_avatarIndex && player.m_avatarIndex < m_avatarsUses.Length)
                {
                    m_avatarsUses[player.m_avatarIndex]++;
                }
            }
        }

        // Count players
        float scoresStDev = 0;
        int c = Game.instance.GetActivePlayersCount();
        if (c > 1 && score > 0)
        {
            // With 2 players scoring 30 and 10, the average is 20, giving (30/20 - 1)/1 = 0.5.
            // With 4 players scoring 40, 0, 0 and 0, it is (40/10 - 1)/3 = 1. With one player or a
            // zero total it stays 0.
            float avg = (float)score / c;
            // Best score over the average, scaled into [0;1], 0 is even, 1 is all the score on one player
            scoresStDev = (max / avg - 1) / (c - 1);
        }

        // Send analytics event
        Analytics.CustomEvent("LevelSession",
            new Dictionary<string, object>
            {
                { "loadtime", m_loadTime },
                { "duration", duration },
                { "endmode", endMode },
                { "players", c },
                { "deaths", deaths },
                { "score", score },
                { "unbalance", scoresStDev },
                { "fps", FPS.m_fps }
            }
        );
    }

    void OnDestroy()
    {
        // Pending events are flushed when this object is destroyed.
        Analytics.FlushEvents();
    }
}
