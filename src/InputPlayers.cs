/*
 * Tracks which input mapping and device each player channel uses and whether that device is
 * present. Channels are filled by automatic assignment or by a player pressing an Assign key, and
 * both paths go through AssignInputChannel. That method records each mapping's usage bits per
 * device in m_devicesUsage, so conflicting mappings can be refused when assignment is not forced.
 * Joystick presence is polled from Unity's joystick name list at most about once per second, and
 * each channel caches the result as a 0/1 flag.
 */
using UnityEngine;

public class InputPlayers : MonoBehaviourSingleton<InputPlayers>
{
	[System.NonSerialized]
	public PlayerInputChannel[] m_channels = new PlayerInputChannel[Game.PlayersCount];
	public PlayerActionMapping[] m_mappings;

	private string[] m_joysticks;
	private float m_checkJoysticksTimer;
	/// <summary>
	/// Usage bitmask per device slot: joystick mappings use their device index as the slot, and all
	/// other mappings share slot 4.
	/// </summary>
	private int[] m_devicesUsage = new int[5];

	private InputPlayers()
	{
		for (int i = 0; i < m_channels.Length; i++)
		{
			m_channels[i] = new PlayerInputChannel();
		}
	}

	public void GatherJoysticks()
	{
		m_joysticks = Input.GetJoystickNames();
	}
	
	public bool IsJoystickConnected(int idx)
	{
		// A null or empty name counts as disconnected, and so does an index past the list or a
		// list that was never gathered.
		return m_joysticks != null && idx < m_joysticks.Length && m_joysticks[idx] != null && m_joysticks[idx].Length > 0;
	}

	private string GetChannelAssignName(int c)
	{
		PlayerInputChannel channel = m_channels[c];
		if (channel.IsAssigned())
		{
			if (channel.m_mapping.m_device == InputDevice.Joystick)
			{
				return "J" + channel.m_deviceIndex + channel.m_mapping.m_name;
			}
			return channel.m_mapping.m_name;
		}
		return "unassigned";
	}
	
	private int GetDeviceUsageIndex(InputDevice inputDevice, int deviceIndex)
	{
		return inputDevice == InputDevice.Joystick ? deviceIndex : 4;
	}

	public int GetMappingIndex(PlayerActionMapping mapping)
	{
		for (int i = 0; i < m_mappings.Length; i++)
		{
			if (m_mappings[i] == mapping)
			{
				return i;
			}
		}
		return -1;
	}

	public bool AssignInputChannel(int c, int deviceIndex, int map, bool forced = true)
	{
		PlayerInputChannel channel = m_channels[c];
		PlayerActionMapping mapping = m_mappings[map];

		int deviceUsageIndex = GetDeviceUsageIndex(mapping.m_device, deviceIndex);

		// A non-forced assignment fails if any of the mapping's usage bits is already set on that
		// device slot; a forced one takes the bits regardless.
		if (forced || (m_devicesUsage[deviceUsageIndex] & mapping.m_deviceUsage) == 0)
		{
			m_devicesUsage[deviceUsageIndex] |= mapping.m_deviceUsage;

			channel.Assign(deviceIndex, mapping);
			channel.m_connected = CheckInputChannelConnected(c) ? 1 : 0;
			return true;
		}

		return false;
	}

	public void UnassignInputChannel(int c)
	{
		PlayerInputChannel channel = m_channels[c];

		if (!channel.IsAssigned())
		{
			return;
		}

		int deviceUsageIndex = GetDeviceUsageIndex(channel.m_mapping.m_device, channel.m_deviceIndex);
		// Releases the mapping's usage bits on its device slot before the channel is marked with
		// device index -1.
		m_devicesUsage[deviceUsageIndex] &= ~channel.m_mapping.m_deviceUsage;

		channel.m_deviceIndex = -1;
	}

	public bool CheckInputChannelConnected(int idx)
	{
		PlayerInputChannel channel = m_channels[idx];

		if (!channel.IsAssigned())
		{
			return false;
		}
		
		if (channel.m_mapping.m_device == InputDevice.Joystick)
		{
			return IsJoystickConnected(channel.m_deviceIndex);
		}
		
		return true;
	}
	
	/// <summary>
	/// Works in three passes. First, each connected joystick i goes to channel i with mapping 0.
	/// Then, if fewer than two channels are assigned, the first free channel gets mapping 4 and the
	/// next free one gets mapping 5; if exactly two are assigned, the first free channel gets
	/// mapping 3. The default forced flag makes these calls ignore usage conflicts.
	/// </summary>
	public void AutoAssignInputChannels()
	{
		int count = 0;
		for (int i = 0; i < m_channels.Length; i++)
		{
			PlayerInputChannel channel = m_channels[i];
			if (channel.IsAssigned())
			{
				count++;
				continue;
			}

			if (IsJoystickConnected(i) && AssignInputChannel(i, i, 0))
			{
				count++;
			}
		}

		if (count < 2)
		{
			for (int i = 0; i < m_channels.Length; i++)
			{
				if (!m_channels[i].IsAssigned())
				{
					if (AssignInputChannel(i, 0, 4))
					{
						count++;
					}
					break;
				}
			}
			
			for (int i = 0; i < m_channels.Length; i++)
			{
				if (!m_channels[i].IsAssigned())
				{
					if (AssignInputChannel(i, 0, 5))
					{
						count++;
					}
					break;
				}
			}
		}
		else if (count < 3)
		{
			for (int i = 0; i < m_channels.Length; i++)
			{
				if (!m_channels[i].IsAssigned())
				{
					if (AssignInputChannel(i, 0, 3))
					{
						count++;
					}
					break;
				}
			}
		}
		
		Debug.Log("AssignDefaultInputChannels: ");
		for (int i = 0; i < m_channels.Length; i++)
		{
			Debug.Log(" C" + i + ": " + GetChannelAssignName(i));
		}
	}

	public bool ManuallyAssignInputChannel(int idx)
	{
		PlayerInputChannel channel = m_channels[idx];

		// Mappings are scanned in array order, and the first pressed Assign key wins.
		for (int i = 0; i < m_mappings.Length; i++)
		{
			PlayerActionMapping mapping = m_mappings[i];

			if (mapping.m_device == InputDevice.Joystick)
			{
				// Key names number joysticks from 1 while device index j starts at 0, so device j
				// polls the key prefixed J(j+1).
				for (int j = 0; j < 4; j++)
				{
					string keyJoy = "J" + (j + 1) + mapping.m_keys[(int)ActionID.Assign];
					if (Input.GetAxis(keyJoy) > 0 || Input.GetButton(keyJoy))
					{
						// The old assignment is released first so its usage bits do not linger on
						// the previous device.
						UnassignInputChannel(idx);
						if (AssignInputChannel(idx, j, i))
						{
							Debug.Log("Assigned channel " + idx + " on device " + channel.m_deviceIndex + " with map " + channel.m_mapping.m_name);

							channel.m_actions[(int)ActionID.Assign].Reset(true);
							return true;
						}
						
						Debug.LogError("failed to assign?!");
					}
				}
			}
			else
			{
				string keyAssn = mapping.m_keys[(int)ActionID.Assign];
				if (Input.GetAxis(keyAssn) > 0)
				{
					UnassignInputChannel(idx);
					if (AssignInputChannel(idx, 0, i))
					{
						Debug.Log("Manually assigned channel " + idx + " on keyboard with map " + channel.m_mapping.m_name);

						channel.m_actions[(int)ActionID.Assign].Reset(true);
						return true;
					}
					
					Debug.LogError("failed to assign?!");
				}
			}
		}
		
		return false;
	}

	public int GetInputChannelConnection(int c)
	{
		PlayerInputChannel channel = m_channels[c];
		return channel.m_connected;
	}

	public bool CheckAllChannelsConnections(bool force = false)
	{
		bool anyChanged = false;
		// The timer counts down on every call, so the joystick list is refreshed about once per
		// second, or at once when forced.
		m_checkJoysticksTimer -= Time.deltaTime;
		if (m_checkJoysticksTimer < 0f || force)
		{
			m_checkJoysticksTimer = 1f;
			instance.GatherJoysticks();

			for (int c = 0; c < m_channels.Length; c++)
			{
				PlayerInputChannel channel = m_channels[c];
				int conn = CheckInputChannelConnected(c) ? 1 : 0;
				bool changed = (channel.m_connected != conn);
				anyChanged = anyChanged || changed;
				channel.m_connected = conn;
			}
		}

		// True only when a poll ran in this call and some channel's flag flipped.
		return anyChanged;
	}

	public int FindDeviceChannel(InputDevice inputDevice, int deviceIndex)
	{
		for (int i = 0; i < m_channels.Length; i++)
		{
			if (m_channels[i].m_deviceIndex == deviceIndex && m_channels[i].m_mapping.m_device == inputDevice)
			{
				return i;
			}
		}
		return -1;
	}
}
