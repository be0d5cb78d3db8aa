/*
 * Animates a chest that opens its lid, drops a player's treasures into itself one at a time, and
 * later empties them through its floor before closing again. SetPlayerOwner builds the shuffled
 * treasure list, and MoveLid starts a lid swing. Update drives the lid and, only while the chest
 * counts as open, the spawning and flushing steps. m_isOpen flips only when a swing completes, so
 * spawning starts once the opening swing ends, and flushing ends by starting the closing swing
 * itself.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class EndChest : MonoBehaviour
{
    bool m_isOpen;
    bool m_lidMove;
    float m_lidTime;
    float m_delay;
    Transform m_model;
    Transform m_lid;
    /// <summary>
    /// Running total of the values of the items spawned so far; flushing does not reduce it.
    /// </summary>
    [NonSerialized] public int m_treasureValue;
    int m_treasureSpawnIndex;
    List<int> m_treasures;
    List<Item> m_items;
    float m_spawnTreasureDelay;
    bool m_flushingTreasures;
    float m_flushTime;

    void Awake()
    {
        m_model = transform.GetChild(0);
        m_lid = m_model.FindChild("Lid");
        m_isOpen = false;
        m_treasureValue = 0;
    }

    void Update()
    {
        if (m_delay > 0)
        {
            m_delay -= Time.deltaTime;
            return;
        }
        UpdateLid();
        if (m_isOpen)
        {
            if (!HasFinishedSpawningTreasures())
            {
                UpdateSpawningTreasures();
            }
            if (!HasFinishedFlushingTreasures())
            {
                UpdateFlushingTreasures();
            }
        }
    }

    /// <summary>
    /// The swing waits delay seconds and then starts from the beginning of the curve. Update
    /// returns early during the countdown, so spawning and flushing pause as well.
    /// </summary>
    public void MoveLid(float delay)
    {
        m_delay = delay;
        m_lidMove = true;
        m_lidTime = 0;
    }

    void UpdateLid()
    {
        if (m_lidMove)
        {
            float duration = CurvesConfig.instance.m_chestLidMoveDuration;
            m_lidTime = Mathf.Min(duration, m_lidTime + Time.deltaTime);
            float r = m_lidTime / duration;
            r = CurvesConfig.instance.m_chestLidMove.Evaluate(r);
            if (m_isOpen)
            {
                // While the chest is open the curve plays backwards, so one animation serves both
                // opening and closing.
                r = 1 - r;
            }
            float rotation = r * 90;
            m_lid.localRotation = Quaternion.Euler(new Vector3(rotation, 0, 0));
            if (m_lidTime == duration)
            {
                m_lidMove = false;
                m_isOpen = !m_isOpen;
            }
        }
    }

    /// <summary>
    /// This must run before the lid finishes opening, because m_treasures is only created here and
    /// spawning reads it. Each inventory slot from 1 to 4 adds its count of that item type; a count
    /// of 3 in slot 2 adds 2, 2, 2.
    /// </summary>
    public void SetPlayerOwner(int idx)
    {
        // Collect treasures
        m_treasures = new List<int>();
        PlayerProfile profile = Game.instance.GetPlayerProfile(idx);
        for (int i = 1; i < 5; i++)
        {
            for (int n = 0; n < profile.m_inventory[i]; n++)
            {
                m_treasures.Add(i);
            }
        }

        // Shuffle by random keys: a Sort with a random comparer throws on more than 16 items.
        m_treasures = m_treasures.OrderBy(x => UnityEngine.Random.value).ToList();

        // Reset
        m_items = new List<Item>();
    }

    void UpdateSpawningTreasures()
    {
        if (m_spawnTreasureDelay > 0)
        {
            m_spawnTreasureDelay -= Time.deltaTime;
            return;
        }

        // A new item appears every 0.2 to 0.4 seconds until the list is used up.
        m_spawnTreasureDelay = UnityEngine.Random.Range(0.2f, 0.4f);

        // Get the highest item's Y in the chest
        float hy = 0;
        // Heights are measured along the chest's up axis from its pivot, plus 0.25, so items
        // already stacked in the chest push the spawn point upward.
        foreach (Item item in m_items)
        {
            float y = Vector3.Dot(transform.up, item.transform.position - transform.position) + 0.25f;
            hy = Mathf.Max(hy, y);
        }

        // Spawn a new item
        ItemType itemType = (ItemType)m_treasures[m_treasureSpawnIndex++];
        float ox = UnityEngine.Random.Range(-0.15f, 0.15f);
        // The spawn point is at least 1.6 up and otherwise 0.45 above the highest item; a top item
        // 1.5 up gives hy 1.75 and a spawn at 2.2.
        float oy = Mathf.Max(1.6f, hy + 0.25f + 0.20f);
        float oz = UnityEngine.Random.Range(-0.0f, 0.0f);
        Vector3 spawnPos = transform.position + transform.right * ox + transform.up * oy + transform.forward * oz;
        Item spawnedItem = ItemsManager.instance.SpawnItemAtPos(itemType, spawnPos, null);
        spawnedItem.m_inMenu = true;
        spawnedItem.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
        spawnedItem.transform.up = transform.up;
        spawnedItem.ThrowUp(-transform.up * 2);
        spawnedItem.m_gravityScale = 5;
        m_items.Add(spawnedItem);

        // Update chest value
        m_treasureValue += Item.GetItemTypeValue(itemType);
    }

    public bool HasFinishedSpawningTreasures()
    {
        return m_treasureSpawnIndex == m_treasures.Count;
    }

    public void FlushTreasures()
    {
        // Open the floor of the chest
        Transform bottom = transform.FindChild("Bottom");
        bottom.gameObject.SetActive(false);

        // Init flushing treasures
        m_flushTime = Time.time;
        m_flushingTreasures = true;
        foreach (Item item in m_items)
        {
            item.m_gravityScale = 12;
        }
    }

    void UpdateFlushingTreasures()
    {
        for (int i = 0; i < m_items.Count; i++)
        {
            Item item = m_items[i];
            float y = item.transform.position.y;
            // An item counts as flushed once it is below the chest pivot in world Y. The i-- keeps
            // the loop on the element that moved into slot i.
            if (y < transform.position.y)
            {
                m_items.RemoveAt(i);
                ItemsManager.instance.ConsumeItem(item);
                i--;
            }
        }

        // After 4 seconds, items still inside are consumed anyway, so the list empties.
        if (Time.time > m_flushTime + 4)
        {
            foreach (Item item in m_items)
            {
                ItemsManager.instance.ConsumeItem(item);
            }
            m_items.Clear();
        }

        // The chest is still open here, so MoveLid(0) starts the closing swing at once.
        if (m_items.Count == 0)
        {
            m_flushingTreasures = false;
            MoveLid(0.0f);
        }
    }

    public bool HasFinishedFlushingTreasures()
    {
        return !m_flushingTreasures;
    }
}
