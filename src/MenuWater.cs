/*
 * Bobs the object below its starting local height unless m_animated is off.
 */
using UnityEngine;

public class MenuWater : MonoBehaviour
{
	public float m_offset;
	public bool m_animated = true;
	public float m_amplitude = 0.5f;
	public float m_period = 2f;

	private float m_origin = 1f;

	private void Start()
	{
		m_origin = transform.localPosition.y;
	}

	private void Update()
	{
		Vector3 pos = transform.localPosition;

		if (m_animated)
		{
			// Swings between origin and origin minus twice the amplitude, over a cycle of 2 ×
			// m_period seconds.
			pos.y = m_origin - m_amplitude + Mathf.Sin(m_offset + Time.time * Mathf.PI / m_period) * m_amplitude;
		}
		else
		{
			pos.y = m_origin;
		}

		transform.localPosition = pos;
	}
}
