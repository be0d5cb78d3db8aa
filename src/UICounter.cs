/*
 * Shows an integer that counts one step at a time toward a target; AddValue and SetValue set the
 * target and either jump to it or leave Update to step there.
 */
using UnityEngine;
using TMPro;

public class UICounter : MonoBehaviour
{
	public 	float			m_speed		= 10.0f;
	public 	int				m_value		= 0;
	private	int				m_target	= 0;
	private	float			m_timer		= 0.0f;
	private	TextMeshProUGUI	m_text		= null;

	private void Awake()
	{
		m_text = GetComponent<TextMeshProUGUI>();

		SetValue(m_value);
	}

	public void AddValue(int value, bool animated = false)
	{
		m_timer = 0.0f;

		// The offset is added to the displayed value, not to a pending target.
		m_target = m_value + value;

		if (animated == false)
		{
			m_value = m_target;
		}

		Apply();
	}

	public void SetValue(int value, bool animated = false)
	{
		m_timer = 0.0f;

		m_target = value;

		if (animated == false)
		{
			m_value = m_target;
		}

		Apply();
	}

	public bool IsReady()
	{
		return m_value == m_target;
	}

	void Update()
	{
		m_timer -= Time.deltaTime;
		if (m_timer > 0.0f)
		{
			return;
		}

		// Steps are 1/m_speed seconds apart, 0.1 s at the default; within 20 of the target the gap
		// grows by up to four times that, scaled by the eased closeness, so counting slows near
		// the end.
		float speedScale = 1.0f / m_speed;

		int distance = Mathf.Abs(m_target - m_value);
		if (distance < 20)
		{
			float distanceScale = 1.0f - (distance / 20.0f);
			speedScale += speedScale * 4.0f * GFMath.CurvedDistribution(distanceScale, GFCurve.EasyIn);
		}

		m_timer += speedScale;

		if (m_value != m_target)
		{
			if (m_value < m_target)
			{
				++m_value;
			}
			else
			{
				--m_value;
			}

			Apply();
		}
	}

	private void Apply()
	{
		m_text.text = m_value.ToString();
	}
}
