using UnityEngine;

/// <summary>
/// Shakes its transform for a moment, then puts it back where it was.
/// </summary>
public class Shaker : MonoBehaviour
{
	public float m_duration = 0.3f;
	public float m_amplitude = 8.0f;

	private float m_timer = 0.0f;
	private Vector3 m_restPosition;

	public void Shake()
	{
		if (m_timer <= 0.0f)
		{
			m_restPosition = transform.localPosition;
		}
		m_timer = m_duration;
	}

	private void Update()
	{
		if (m_timer <= 0.0f)
		{
			return;
		}

		// Unscaled, so it shakes while the game is paused too.
		m_timer -= Time.unscaledDeltaTime;
		if (m_timer > 0.0f)
		{
			transform.localPosition = m_restPosition + new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), 0.0f) * m_amplitude;
		}
		else
		{
			transform.localPosition = m_restPosition;
		}
	}
}
