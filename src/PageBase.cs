using UnityEngine;

/// <summary>
/// Base of every UI page. UIManager opens and closes the pages; the navigator runs the first
/// enabled action whose menu action is pressed in this frame.
/// </summary>
public class PageBase : MonoBehaviour
{
	public NavigatorAction[] m_navigatorActions;

	private bool m_navigatorActive = true;
	private bool m_isOpen = false;

	public virtual void OnOpen()
	{
		m_isOpen = true;

		string cameraName = GetCameraName();
		if (cameraName != string.Empty)
		{
			SetCamera(cameraName, 0.0f, GFCurve.Linear);
		}
	}

	public virtual void OnClose()
	{
		m_isOpen = false;
	}

	public virtual void OnUpdate()
	{
	}

	public virtual void OnGainFocus()
	{
	}

	public virtual void OnLoseFocus()
	{
	}

	public virtual void OnBackgroundClose()
	{
		ClosePage();
	}

	/// <summary>
	/// Empty means the page doesn't move the camera.
	/// </summary>
	public virtual string GetCameraName()
	{
		return string.Empty;
	}

	public bool IsOpen()
	{
		return m_isOpen;
	}

	public void ClosePage()
	{
		UIManager.instance.ClosePage();
	}

	public void EnableNavigatorAction(int index, bool enabled)
	{
		m_navigatorActions[index].m_enabled = enabled;
	}

	public void SetNavigatorActive(bool active)
	{
		m_navigatorActive = active;
	}

	/// <summary>
	/// Called by UIManager after OnUpdate, so it runs for pages that don't call base.OnUpdate.
	/// </summary>
	public void UpdateNavigator()
	{
		if (!m_navigatorActive || m_navigatorActions == null)
		{
			return;
		}

		foreach (NavigatorAction action in m_navigatorActions)
		{
			if (action.m_enabled && InputMenus.instance.GetAction(action.m_menuAction))
			{
				switch (action.m_command)
				{
				case NavigatorCommand.ChangePage:
					UIManager.instance.ChangePage(action.m_param, true, true);
					break;
				case NavigatorCommand.OpenPage:
					UIManager.instance.OpenPage(action.m_param);
					break;
				case NavigatorCommand.ClosePage:
					ClosePage();
					break;
				}
				if (action.m_event != null)
				{
					action.m_event.Invoke();
				}
				return;
			}
		}
	}

	/// <summary>
	/// The camera object of that name becomes the camera manager's pose, blended over duration.
	/// </summary>
	public void SetCamera(string cameraName, float duration, GFCurve curve)
	{
		Camera camera = Game.instance.m_sceneAccess.Find(cameraName).GetComponent<Camera>();
		CameraManager.instance.Blend(duration, curve);
		CameraManager.instance.SetPose(CameraPose.FromCamera(camera));
	}
}
