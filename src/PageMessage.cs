/*
 * Shows a single reusable message page: Show sets the options and text on the shared instance and
 * opens the page only if it is closed, so a second call while it is open just replaces the text
 * and options. Options control the continue button, a timeout that closes the page and then calls
 * back, a per-frame callback, a close callback and modal behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class PageMessage : PageBase
{
	public delegate	void				Callback();

	// Must be a singleton where there can only be one instance of PageMessage at a time..
	public static	PageMessage			instance	= null;

	// Options
	public class	Options
	{
		public bool					m_continueButton		= true;
		public bool					m_modal					= false;
		public float				m_timeout				= 0.0f;

		// Callbacks
		public Callback				m_updateCallback		= null;
		public Callback				m_timeoutCallback		= null;
		public Callback				m_closeCallback			= null;
	}
	private Options					m_options				= null;

	// Common
	private		float				m_timer					= 0;
	private		Text				m_text					= null;

	/// <summary>
	/// Each constructed instance overwrites the shared reference, so Show uses the last one
	/// created.
	/// </summary>
	private	PageMessage()
	{
		instance = this;
	}

	public static void Show(string text, Options options = null)
	{
		instance.m_options = options;

		instance.SetText(text);

		if (instance.IsOpen() == false)
		{
			UIManager.instance.OpenPage("PageMessage");
		}
	}

	private void Awake()
	{
		m_text = Utils.FindChild(instance.transform, "Text").GetComponent<Text>();
	}

	public void SetText(string text)
	{
		m_text.text = text;
	}

	public override void OnOpen()
	{
		base.OnOpen();

		m_timer = 0.0f;

		// Null options mean defaults, which show the continue button.
		bool continueActive = m_options != null ? m_options.m_continueButton : true;
		Utils.FindChild(instance.transform, "ButtonContinue").gameObject.SetActive(continueActive);
	}

	public override void OnClose()
	{
		base.OnClose();

		if (m_options != null && m_options.m_closeCallback != null)
		{
			m_options.m_closeCallback();
		}
	}

	public override void OnUpdate()
	{
		if (m_options != null)
		{
			// The timer advances only with a positive timeout; the update callback is skipped on
			// the frame the timeout fires.
			if (m_options.m_timeout > 0.0f)
			{
				m_timer += Time.deltaTime;
				if (m_timer > m_options.m_timeout)
				{
					ClosePage();

					if (m_options.m_timeoutCallback != null)
					{
						m_options.m_timeoutCallback();
					}

					return;
				}
			}
	
			if (m_options.m_updateCallback != null)
			{
				m_options.m_updateCallback();
			}
		}
	}

	public override void OnBackgroundClose()
	{
		// Modal messages shake instead of closing on a background click.
		if (m_options != null && m_options.m_modal)
		{
			GetComponent<Shaker>().Shake();
		}
		else
		{
			base.OnBackgroundClose();
		}
	}
}
