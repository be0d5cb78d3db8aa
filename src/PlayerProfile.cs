using System;
using UnityEngine;

/// <summary>
/// One seat: whether it plays, its avatar, its player object, its loot and scores.
/// </summary>
public class PlayerProfile
{
    public int m_id;
    public bool m_active = false;
    public int m_avatarIndex;
    public Player m_player;
    /// <summary>
    /// One count per item type; slot Items counts the planks delivered to the ark.
    /// </summary>
    public int[] m_inventory = new int[(int)ItemType.Max];
    public int m_deaths;
    public bool m_respawn;
    public int m_totalScore;
    public int m_place;
    public int m_placeOld;

    private static readonly uint[] Colors = { 0xFFE04040, 0xFF4070E0, 0xFF40C050, 0xFFE0C040 };

    public void OnInit(int id)
    {
        m_id = id;
        m_avatarIndex = Config.instance.m_data.m_avatars[id];
    }

    public void ActivatePlayer()
    {
        m_active = true;
    }

    public void OnStartGameSession()
    {
        m_active = false;
        m_totalScore = 0;
        m_place = 0;
        m_placeOld = 0;
    }

    public void OnStartLevelSession()
    {
        Array.Clear(m_inventory, 0, m_inventory.Length);
        m_deaths = 0;
        m_respawn = false;
    }

    public void OnEndGameSession()
    {
        m_active = false;
    }

    public int GetTreasureScore()
    {
        int score = 0;
        for (int it = (int)ItemType.Wood; it < (int)ItemType.Max; ++it)
        {
            score += m_inventory[it] * Item.GetItemTypeValue((ItemType)it);
        }
        return score;
    }

    public int GetTreasureCount()
    {
        int count = 0;
        for (int it = (int)ItemType.Wood; it < (int)ItemType.Max; ++it)
        {
            count += m_inventory[it];
        }
        return count;
    }

    /// <summary>
    /// The seat's colour as 0xAARRGGBB.
    /// </summary>
    public uint GetColor()
    {
        return Colors[m_id];
    }

    public void GiveDebugTreasures()
    {
        m_inventory[(int)ItemType.Silver] += UnityEngine.Random.Range(1, 6);
        m_inventory[(int)ItemType.Gold] += UnityEngine.Random.Range(0, 4);
        m_inventory[(int)ItemType.Diamond] += UnityEngine.Random.Range(0, 2);
    }

    /// <summary>
    /// The player object is created on the first spawn and kept until DespawnPlayer.
    /// </summary>
    public void SpawnPlayer(Transform spawnPoint, bool play, bool inAir)
    {
        if (!m_player)
        {
            GameObject go = UnityEngine.Object.Instantiate(Game.instance.m_avatars[m_avatarIndex]);
            m_player = go.GetComponent<Player>();
            m_player.OnCreatePlayer(m_id);
        }
        m_player.Show();
        m_player.OnSpawnPlayer(spawnPoint, play, inAir);
    }

    public void DespawnPlayer()
    {
        // A seat that joined but never spawned, such as one that only saw a failed ending, has no
        // player.
        if (!m_player)
        {
            return;
        }
        m_player.OnDespawnPlayer();
        m_player.OnDestroyPlayer();
        UnityEngine.Object.Destroy(m_player.gameObject);
        m_player = null;
    }

    public static void FixPlayerMaterial(Material material, Texture cubemap)
    {
        material.SetTexture("_Cube", cubemap);
    }
}
