/*
 * Marks a spot where items spawn, snapped to whole units on init, and counts the items lying near
 * it.
 */
using UnityEngine;

public class ItemSpawner : MonoBehaviour
{
	public int m_nearItemsCount = 0;
	public bool m_alignPosition = true;

	public bool m_spawnWood = true;
	public bool m_spawnCoin = true;
	public bool m_spawnGem = true;

	public void OnInit()
	{
		m_nearItemsCount = 0;

		if (m_alignPosition)
		{
			Vector3 pos = transform.position;
			pos.x = Mathf.Round(pos.x);
			pos.y = Mathf.Round(pos.y);
			pos.z = Mathf.Round(pos.z);
			transform.position = pos;
		}
	}

	public bool IsNearPos(Vector3 pos)
	{
		// Near means strictly within 0.5 units, compared as the squared length 0.25.
		return (pos - transform.position).sqrMagnitude < (0.5f * 0.5f);
	}
}
