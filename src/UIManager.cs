using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the pages under it, known by their object names. Open pages form a stack and the top one
/// has the focus.
/// </summary>
public class UIManager : MonoBehaviourSingleton<UIManager>
{
	public const float FadeTime = 0.5f;

	[NonSerialized]
	public string m_lastPage = string.Empty;

	private Dictionary<string, PageBase> m_pages = new Dictionary<string, PageBase>();
	private List<PageBase> m_openPages = new List<PageBase>();

	public void OnInit()
	{
		foreach (PageBase page in GetComponentsInChildren<PageBase>(true))
		{
			m_pages[page.name] = page;
			page.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Closes every open page and opens the named one, behind a fade out and before a fade in when
	/// asked.
	/// </summary>
	public void ChangePage(string name, bool fadeOut, bool fadeIn)
	{
		if (fadeOut)
		{
			Fade.instance.FadeOut(FadeTime, () => DoChangePage(name, fadeIn));
		}
		else
		{
			DoChangePage(name, fadeIn);
		}
	}

	private void DoChangePage(string name, bool fadeIn)
	{
		m_lastPage = m_openPages.Count > 0 ? GetTopPage().name : string.Empty;
		while (m_openPages.Count > 0)
		{
			CloseTopPage();
		}
		OpenTopPage(name);

		if (fadeIn)
		{
			Fade.instance.FadeIn(FadeTime, null);
		}
	}

	public void OpenPage(string name)
	{
		if (m_openPages.Count > 0)
		{
			GetTopPage().OnLoseFocus();
		}
		OpenTopPage(name);
	}

	public void ClosePage()
	{
		CloseTopPage();
		if (m_openPages.Count > 0)
		{
			GetTopPage().OnGainFocus();
		}
	}

	/// <summary>
	/// Updates the top page; false when no page is open.
	/// </summary>
	public bool OnUpdate()
	{
		if (m_openPages.Count == 0)
		{
			return false;
		}

		PageBase page = GetTopPage();
		page.OnUpdate();
		if (page.IsOpen())
		{
			page.UpdateNavigator();
		}
		return true;
	}

	private PageBase GetTopPage()
	{
		return m_openPages[m_openPages.Count - 1];
	}

	private void OpenTopPage(string name)
	{
		PageBase page = m_pages[name];
		page.gameObject.SetActive(true);
		m_openPages.Add(page);
		page.OnOpen();
		page.OnGainFocus();
	}

	private void CloseTopPage()
	{
		PageBase page = GetTopPage();
		m_openPages.RemoveAt(m_openPages.Count - 1);
		page.OnClose();
		page.gameObject.SetActive(false);
	}
}
