/*
 * Per-level item count ranges drawn at session start, plus an ark work score.
 */
using UnityEngine;

public class LevelConfig : MonoBehaviour
{
	public LevelConfig()
	{
	}

	public int m_minWoodCount = 12;
	public int m_maxWoodCount = 16;

	public int m_minTreasureCount = 6;
	public int m_maxTreasureCount = 12;

	public int m_arkWorkScore = 10;
}
