/*
 * Shows a splash for m_life seconds and then starts the main game flow; A or B skips it when
 * skipping is allowed, but only after the first half second.
 */
using UnityEngine;

public class PageSplash : PageBase
{
	public bool m_allowSkip = true;
	public float m_life = 2.0f;
	public string m_nextPage = string.Empty;
	private float m_timer = 0.0f;

	public override void OnOpen()
	{
		base.OnOpen();

		m_timer = 0.0f;
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		m_timer += Time.deltaTime;

		if (m_timer > 0.5f)
		{
			if (m_allowSkip && (InputMenus.instance.GetAction(MenuAction.A) || InputMenus.instance.GetAction(MenuAction.B)))
			{
				OnSkip();
				return;
			}
		}

		if (m_timer > m_life)
		{
			// Clamping stops the timer from growing past m_life.
			m_timer = m_life;
			OnSkip();
		}
	}

	public void OnSkip()
	{
		Game.instance.StartMain();
	}
}
