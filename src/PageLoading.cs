/*
 * Swaps scenes behind a fade: Setup stores the target page and scene in statics, opening starts
 * the scene load with an instant fade, and updates wait for loading to end before fading back and
 * changing to the stored page. Setup must run before the page opens, since OnOpen reads the stored
 * scene name.
 */
using UnityEngine;

public class PageLoading : PageBase
{
	private const	float				MinimumLoadingTime	= 0.0f;
	private static	string				m_nextPageName;
	private static	string				m_nextSceneName;
	private			float				m_loadingTime		= 0.0f;

	public static void Setup(string nextPageName, string nextSceneName)
	{
		m_nextPageName = nextPageName;
		m_nextSceneName = nextSceneName;
	}

	public static string GetNextPage()
	{
		return m_nextPageName;
	}

	public override void OnOpen()
	{
		base.OnOpen();

		Game.instance.LoadScene(m_nextSceneName);
		Fade.instance.SetFade(0.0f);		// Instant (out of frame).

		m_loadingTime = Time.time;
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		// The strict time test holds the switch back until a frame later than OnOpen.
		if (!Game.instance.m_isSceneLoading && Time.time > m_loadingTime)
		{
			Fade.instance.SetFade(1.0f);		// Animated (back to color).
			UIManager.instance.ChangePage(m_nextPageName, false, true);
		}
	}
}
