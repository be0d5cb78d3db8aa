/*
 * Runs keyed actions on a timeline: each frame GFCinematic advances its clock and executes every
 * key that the clock crossed since the last frame.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class GFCinematicKey
{
	public string m_name;
	public float m_time;
	public GameObject[] m_activateObjects;
	public GameObject[] m_deactivateObjects;
	public AudioSource m_audioSource;
	public UnityEvent m_event;

	public void Execute(GFCinematic cinematic)
	{
		if (m_audioSource)
		{
			m_audioSource.Play();
		}

		// Deactivation runs before activation, so an object listed in both arrays ends up active.
		foreach (GameObject o in m_deactivateObjects)
		{
			o.SetActive(false);
		}

		foreach (GameObject o in m_activateObjects)
		{
			o.SetActive(true);
		}

		m_event.Invoke();
	}
}

public class GFCinematic : MonoBehaviour
{
	public float m_time;
	public GFCinematicKey[] m_keys;

	void Start()
	{
		m_time = 0.0f;
	}

	void Update()
	{
		float prevTime = m_time;
		m_time += Time.deltaTime;

		for (int i = 0; i < m_keys.Length; ++i)
		{
			// The window (previous, current] fires each key once as the clock passes it; keys at
			// time 0 or below never fire, because the clock starts at 0.
			if (prevTime < m_keys[i].m_time && m_keys[i].m_time <= m_time)
			{
				m_keys[i].Execute(this);
			}
		}
	}
}
