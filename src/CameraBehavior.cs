using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the players in view: the camera moves with their centre, at the angle and distance the
/// level camera starts with.
/// </summary>
public class CameraBehavior : MonoBehaviour
{
	private List<Transform> m_targets = new List<Transform>();
	private CameraPose m_startPose;
	private Vector3 m_offset;

	public void OnStart()
	{
		m_startPose = CameraPose.FromCamera(Camera.main);
		// The offset runs from the point the camera looks at on the ground to the camera.
		Vector3 forward = Camera.main.transform.forward;
		float distance = forward.y < 0.0f ? -m_startPose.m_position.y / forward.y : 10.0f;
		m_offset = -forward * distance;
		GatherTargets();
	}

	public void GatherTargets()
	{
		m_targets.Clear();
		for (int i = 0; i < Game.PlayersCount; i++)
		{
			if (Game.instance.IsPlayerActive(i) && Game.instance.GetPlayer(i))
			{
				m_targets.Add(Game.instance.GetPlayer(i).transform);
			}
		}
	}

	public void OnUpdate()
	{
		if (m_targets.Count == 0)
		{
			CameraManager.instance.SetPose(m_startPose);
			return;
		}

		Vector3 centre = Vector3.zero;
		foreach (Transform target in m_targets)
		{
			centre += target.position;
		}
		centre /= m_targets.Count;
		CameraManager.instance.SetPose(new CameraPose(centre + m_offset, m_startPose.m_rotation, m_startPose.m_fov));
	}
}
