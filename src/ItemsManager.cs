/*
 * Spawns, tracks and removes level items, and keeps each spawner in a free or busy list by how
 * many items lie near it. A level session must be started first: it builds the spawner lists that
 * respawning, pickups and drops rely on, then places wood and then treasure on shuffled spawners.
 * During play, UpdateRespawn drops new items at free spawners just under the rising water,
 * weighing the ark's remaining wood need against the treasure already out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemsManager : MonoBehaviourSingleton<ItemsManager>
{
	public GameObject[] m_itemPrefabs;

	private List<Item> m_items = new List<Item>();
	private List<ItemSpawner> m_spawners;
	private int m_itemUID;

	public const float CoinY = 0.4f;

	/// <summary>
	/// Raised whenever a diamond spawns and lowered when one falls off the map.
	/// </summary>
	public int m_diamondsCount;
	public int m_goldCount;
	public int m_silverCount;
	public int m_woodCount;

	public void OnStartLevelSession()
	{
		m_itemUID = 0;
		GatherSpawners();
		SpawnItems();

		m_respawnCooler = 0f;
		m_respawnTimer = 0f;
		m_respawnDelay = 0f;
	}

	public void OnEndLevelSession()
	{
		DespawnItems();
		ClearSpawners();
	}

	public void GatherSpawners()
	{
		m_spawners = new List<ItemSpawner>();

		m_spawnersFree = new List<ItemSpawner>();
		m_spawnersBusy = new List<ItemSpawner>();
		m_spawnersWork = new List<ItemSpawner>();

		Transform t = Game.instance.m_sceneAccess.FindActive("ItemSpawners").transform;
		for (int i = 0; i < t.childCount; i++)
		{
			ItemSpawner spawner = t.GetChild(i).GetComponent<ItemSpawner>();
			spawner.OnInit();
			
			m_spawners.Add(spawner);
			m_spawnersFree.Add(spawner);
		}
		
		// The container is deactivated once gathered, which also hides every spawner under it.
		t.gameObject.SetActive(false);
	}

	private void ClearSpawners()
	{
		m_spawnersWork.Clear();
		m_spawnersFree.Clear();
		m_spawnersBusy.Clear();
		m_spawners.Clear();
	}

	public void SpawnItems()
	{
		GameObject parent = new GameObject("Items");

		// Shuffled by random keys: a Sort with a random comparer throws on more than 16 items.
		List<ItemSpawner> spawners = m_spawners.OrderBy(x => Random.value).ToList();

		LevelConfig level = PageGame.instance.m_levelConfig;
		// Integer Random.Range excludes its max, so the defaults 12 and 16 give 12 to 15 wood.
		int woodCount = Random.Range(level.m_minWoodCount, level.m_maxWoodCount);
		// Each spawner takes at most one initial item, and whatever is left of a count when
		// spawners run out is dropped.
		while (woodCount > 0 && spawners.Count > 0)
		{
			SpawnItemAtSpawner(ItemType.Wood, spawners[0], parent.transform);
			spawners.RemoveAt(0);
			woodCount--;
		}

		int remainingItemCount = Random.Range(level.m_minTreasureCount, level.m_maxTreasureCount);
		m_diamondsCount = 0;
		int diamondsCountMax = 0;
		// Random.Range(1, 10) yields 1 to 9, so a first diamond is allowed 8 times in 9 and a
		// second 1 time in 9.
		if (Random.Range(1, 10) > 1)
		{
			diamondsCountMax++;
		}
		if (Random.Range(1, 10) > 8)
		{
			diamondsCountMax++;
		}
		while (remainingItemCount > 0 && spawners.Count > 0)
		{
			ItemType type;
			int ran = Random.Range(0, 10);
			// Diamonds are placed first; after them, each item is gold when ran is 0 to 5 (6 in
			// 10) and silver otherwise.
			if (diamondsCountMax > 0)
			{
				type = ItemType.Diamond;
				diamondsCountMax--;
				m_diamondsCount++;
			}
			else if (ran <= 5)
			{
				type = ItemType.Gold;
			}
			else
			{
				type = ItemType.Silver;
			}

			SpawnItemAtSpawner(type, spawners[0], parent.transform);
			spawners.RemoveAt(0);
			remainingItemCount--;
		}
	}

	private void SpawnItemAtSpawner(ItemType type, ItemSpawner spawner, Transform parent)
	{
		Vector3 pos = spawner.transform.position;
		if (type != ItemType.Wood)
		{
			pos += Vector3.up * ItemsManager.CoinY;
		}
		SpawnItemAtPos(type, pos, parent);
		OnAddItemAtSpawner(spawner);
	}

	public Item SpawnItemAtPos(ItemType type, Vector3 pos, Transform parent)
	{
		m_itemUID++;
		// Prefabs are indexed by the item type's integer value, so m_itemPrefabs must follow that
		// order; names come out like item_gold_7.
		GameObject go = Instantiate(m_itemPrefabs[(int)type], pos, Quaternion.identity);
		go.name = "item_" + Item.GetItemTypeName(type) + "_" + m_itemUID;
		if (parent)
		{
			go.transform.SetParent(parent, true);
		}
		Item item = go.GetComponent<Item>();
		m_items.Add(item);
		return item;
	}

	private void OnAddItemAtSpawner(ItemSpawner spawner)
	{
		if (spawner.m_nearItemsCount == 0)
		{
			m_spawnersFree.Remove(spawner);
			m_spawnersBusy.Add(spawner);
		}
		spawner.m_nearItemsCount++;
		spawner.transform.localScale = Vector3.one * 0.2f;
	}

	private void OnRemoveItemFromSpawner(ItemSpawner spawner)
	{
		if (spawner.m_nearItemsCount > 0)
		{
			spawner.m_nearItemsCount--;
			if (spawner.m_nearItemsCount == 0)
			{
				m_spawnersBusy.Remove(spawner);
				m_spawnersFree.Add(spawner);
				spawner.transform.localScale = Vector3.one * 0.5f;
			}
		}
	}

	public void OnAddItemAtPos(Vector3 pos)
	{
		ItemSpawner foundSpawner = null;
		// Busy spawners are searched too, so a second item near one raises its count and picking
		// either item up leaves it busy.
		foreach (ItemSpawner spawner in m_spawners)
		{
			if (spawner.IsNearPos(pos))
			{
				foundSpawner = spawner;
				break;
			}
		}

		if (foundSpawner)
		{
			OnAddItemAtSpawner(foundSpawner);
		}
	}

	public void OnRemoveItemFromPos(Vector3 pos)
	{
		ItemSpawner foundSpawner = null;
		// Only busy spawners can hold items, so only they are searched, and the count never drops
		// below zero.
		foreach (ItemSpawner spawner in m_spawnersBusy)
		{
			if (spawner.IsNearPos(pos))
			{
				foundSpawner = spawner;
				break;
			}
		}
		
		if (foundSpawner)
		{
			OnRemoveItemFromSpawner(foundSpawner);
		}
	}

	public void DespawnItems()
	{
		foreach (Item item in m_items)
		{
			// Despawn releases the spawner and destroys the item but leaves the list alone, so the
			// list is cleared after the loop.
			item.Despawn();
		}
		m_items.Clear();
	}

	public void ConsumeItem(Item item)
	{
		m_items.Remove(item);
		Destroy(item.gameObject);
	}

	public void SpawnLostTreasures(Vector3 pos, int count, ItemType type)
	{
		GameObject parent = Game.instance.m_sceneAccess.Find("Items");

		Vector3 startPos = pos;
		// Treasures start 0.9 above the rounded height: the 0.4 coin offset plus 0.5.
		startPos.y = Mathf.Round(pos.y) + ItemsManager.CoinY + 0.5f;

		int arbitrayTopCount = 6;
		// Spread factor: 1 treasure gives 0, 4 give 0.5, and 7 or more give 1. It lowers the
		// minimum launch pitch from 85 toward 60 degrees and adds up to 3 to the speed.
		float dimminisheschance = Mathf.Min((float)(count - 1) / arbitrayTopCount, 1f);
		float classicAngle = Mathf.Lerp(85f, 60f, dimminisheschance);

		while (count-- > 0)
		{
			float angleFromVertical = Random.Range(classicAngle, 85f);

			Quaternion axisWorldRotation = Quaternion.Euler(-angleFromVertical, Random.Range(0f, 360f), 0f);

			Vector3 dirNormalized = axisWorldRotation * Vector3.forward;
			
			// Maps 85 degrees to 1 and 60 to 0, so count 4 with angle 80 gives 0.8 before the
			// curve; the curved value then lerps speed from 3 toward 6 plus up to 1 random.
			float flatAlpha = 1f - (85f - angleFromVertical) / (85f - 60f);
			flatAlpha = GFMath.CurvedDistribution(flatAlpha, GFCurve.EasyIn);
			
			float randomComponent = Random.Range(0f, 1f);
			float speedUpward = Mathf.Lerp(3f, 6f + randomComponent, flatAlpha);

			float speedSphere = speedUpward + 3f * dimminisheschance;

			Vector3 vel = dirNormalized * speedSphere;

			Item item = SpawnItemAtPos(type, startPos, parent.transform);
			item.ThrowUp(vel);
		}
	}

	private void GatherDebugPlacedItems()
	{
		GameObject parent = Game.instance.m_sceneAccess.Find("ItemsDebug");
		if (parent)
		{
			Transform t = parent.transform;
			for (int i = 0; i < t.childCount; i++)
			{
				Transform child = t.GetChild(i);
				
				Item item = child.gameObject.GetComponent<Item>();
				m_items.Add(item);
				OnAddItemAtPos(item.transform.position);
			}
		}
	}

	private List<ItemSpawner> m_spawnersFree;
	private List<ItemSpawner> m_spawnersBusy;
	private List<ItemSpawner> m_spawnersWork;

	private float m_respawnCooler;
	private float m_respawnTimer;
	private float m_respawnDelay;

	public void UpdateRespawn()
	{
		CountTreasures();

		// The timer keeps running while the water is not rising, so a pending delay can run out
		// during that time.
		m_respawnTimer += Time.deltaTime;
		if (!WaveGenerator.WaterGoingUp)
		{
			m_spawnersWork.Clear();
			return;
		}

		if (m_respawnTimer > m_respawnDelay)
		{
			m_respawnCooler -= Time.deltaTime;
			if (m_respawnCooler < 0f)
			{
				m_respawnCooler = 0.5f;

				GatherFreeWaterSpawners();
				if (RespawnAtFreeWaterSpawner())
				{
					// A success less than 2 seconds after the previous one sets a longer wait of 4
					// to 8 seconds; otherwise the wait is 1 to 8.
					if (m_respawnTimer < 2f)
					{
						m_respawnDelay = Random.Range(4f, 8f);
					}
					else
					{
						m_respawnDelay = Random.Range(1f, 8f);
					}
					m_respawnTimer = 0f;
					m_respawnCooler = 0f;

					m_spawnersWork.Clear();
				}
			}
		}
	}

	private void GatherFreeWaterSpawners()
	{
		m_spawnersWork.Clear();

		for (int i = 0; i < m_spawnersFree.Count; i++)
		{
			var spawner = m_spawnersFree[i];
			Vector3 pos = spawner.transform.position;
			float waterY = Water.GetWaterLevelAt(pos);
			float diff = pos.y - waterY;
			// Keeps free spawners lying 0.4 to 1 unit under the water surface; for example, a
			// spawner at y 2 with water at 2.7 gives -0.7 and qualifies.
			if (-1f < diff && diff < -0.4f)
			{
				m_spawnersWork.Add(spawner);
			}
		}
	}

	private bool RespawnAtFreeWaterSpawner()
	{
		if (m_spawnersWork.Count > 0)
		{
			return RespawnItemAtSpawner(m_spawnersWork[Random.Range(0, m_spawnersWork.Count)]);
		}

		return false;
	}

	private bool RespawnItemAtSpawner(ItemSpawner spawner)
	{
		int arkWork = Game.instance.m_progression.GetRemainingArkWork();
		int wood = GetAvailableWoodCount();
		int treasure = GetAvailableTreasureCount();
		GameObject parent = Game.instance.m_sceneAccess.Find("Items");

		// The surplus of wood on the map over the ark work still needed; carried wood stays in
		// m_items and counts.
		int woodNeeded = wood - arkWork;
		if (woodNeeded < 2)
		{
			// The wood chance is 1 in spawn. The base falls as the time stage rises, and the
			// addend grows with the surplus: 3 when short, 5 at zero, 7 at one. For example, stage
			// 1 with a deficit gives 1 in 6.
			int spawn = 4 - Game.instance.m_progression.GetLevelTimeStage();
			if (woodNeeded < 0)
			{
				spawn += 3;
			}
			else if (woodNeeded < 1)
			{
				spawn += 5;
			}
			else if (woodNeeded < 2)
			{
				spawn += 7;
			}
			if (Random.Range(0, spawn) == 0)
			{
				Debug.Log("  +wood");
				SpawnItemAtSpawner(ItemType.Wood, spawner, parent.transform);
				return true;
			}
		}

		// The diamond chance is 1 in 5, 15 or 30 with 0, 1 or 2 diamonds out, and none from 3 on.
		int chanceDia = 0;
		if (m_diamondsCount == 0)
		{
			chanceDia = 5;
		}
		else if (m_diamondsCount == 1)
		{
			chanceDia = 15;
		}
		else if (m_diamondsCount == 2)
		{
			chanceDia = 30;
		}
		// Each treasure check draws a fresh cap of 4 to 7, so fewer treasures on the map pass more
		// often.
		if (treasure < Random.Range(4, 8) && chanceDia > 0 && Random.Range(0, chanceDia) == 0)
		{
			Debug.Log("  +diamond");
			SpawnItemAtSpawner(ItemType.Diamond, spawner, parent.transform);
			m_diamondsCount++;
			return true;
		}

		// The fallback treasure passes 1 in 3 and is gold 7 times in 10.
		if (treasure < Random.Range(4, 8) && Random.Range(0, 3) == 0)
		{
			ItemType type;
			int ran = Random.Range(0, 10);
			if (ran < 7)
			{
				type = ItemType.Gold;
			}
			else
			{
				type = ItemType.Silver;
			}

			Debug.Log("  +" + (type == ItemType.Gold ? "gold" : "silver"));
			SpawnItemAtSpawner(type, spawner, parent.transform);
			return true;
		}

		return false;
	}

	public int GetAvailableWoodCount()
	{
		int result = 0;
		for (int i = 0; i < m_items.Count; i++)
		{
			if (m_items[i].m_type == ItemType.Wood)
				result++;
		}
		return result;
	}
	
	public int GetAvailableTreasureCount()
	{
		int result = 0;
		for (int i = 0; i < m_items.Count; i++)
		{
			if (m_items[i].m_type != ItemType.Wood)
				result++;
		}
		return result;
	}

	public void CountTreasures()
	{
		m_goldCount = 0;
		m_silverCount = 0;
		m_woodCount = 0;
		for (int i = 0; i < m_items.Count; i++)
		{
			if (m_items[i].m_type == ItemType.Gold)
				m_goldCount++;
			else if (m_items[i].m_type == ItemType.Silver)
				m_silverCount++;
			else if (m_items[i].m_type == ItemType.Wood)
				m_woodCount++;
		}
	}

}
