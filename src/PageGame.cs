/*
 * Runs a level session: opening finds the level setup and ark, starts the session, spawns active
 * players and starts the camera and water meter. Each update drives player input and logic, item
 * respawns, respawns and late joins, the camera and the meter. Closing unpauses, despawns players
 * and ends the level session, and also ends the game session when the next page is PageMain.
 */
using UnityEngine;

public class PageGame : PageBase
{
	public static	PageGame		instance	= null;
	[System.NonSerialized]
	public			Ark				m_ark		= null;
	[System.NonSerialized]
	public			LevelConfig		m_levelConfig;
	[System.NonSerialized]
	public			bool			m_debugCameraOn	= false;
	private			float			m_debugCameraDuration = 8.0f;
	private			float			m_debugCameraTime = 0.0f;
	private			CameraPose		m_debugCameraStartPose;
	private			CameraPose		m_debugCameraEndPose;
	private			Camera			m_debugCamera;
	public			CameraBehavior	m_cameraBehavior = null;

	[System.NonSerialized]
	public bool		m_pause = false;

	public	PageGame()
	{
		// Only the first instance is registered as the shared one; later ones just log a warning.
		if (instance == null)
		{
			instance = this;
		}
		else
		{
			Debug.Log("Singleton warning: " + GetType().ToString());
		}
	}

	public override void OnOpen()
	{
		base.OnOpen();

		m_levelConfig = Game.instance.m_sceneAccess.Find("Setup").GetComponent<LevelConfig>();
		m_ark = Game.instance.m_sceneAccess.Find("Ark").GetComponent<Ark>();

		Game.instance.m_playersLighting = true;

		Game.instance.OnStartLevelSession();

		m_ark.OnStart();

		SpawnPlayers();
	
		m_cameraBehavior = GetComponent<CameraBehavior>();
		m_cameraBehavior.OnStart();
	
		WaterMeter.instance.OnStart();
	
		GameObject debugCameraObj = Game.instance.m_sceneAccess.Find("DebugCamera");
		if (debugCameraObj)
		{
			m_debugCamera = debugCameraObj.GetComponent<Camera>();
			m_debugCameraStartPose = CameraPose.FromCamera(m_debugCamera);
			m_debugCameraEndPose = CameraPose.FromCamera(m_debugCamera.transform.GetChild(0).GetComponent<Camera>());
		}
	}

	public override void OnClose()
	{
		base.OnClose();

		PauseGame(false);

		Game.instance.DespawnPlayers();

		m_levelConfig = null;
		m_ark = null;

		Game.instance.OnEndLevelSession();

		if (PageLoading.GetNextPage() == "PageMain")
		{
			Game.instance.OnEndGameSession();
		}
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		// A pause set by OnLoseFocus is lifted on the next update: menu input goes back to shared
		// ownership and the time scale returns to 1.
		if (m_pause)
		{
			InputMenus.instance.SetSingleOwner(false);
			PauseGame(false);
		}

		Game.instance.UpdatePlayersInput();

		Game.instance.UpdatePlayers();

		ItemsManager.instance.UpdateRespawn();

		// Try to respawn / join
		bool playersChanged = false;
		// The non-short-circuit |= makes both the respawn and the join pass run every frame;
		// camera targets are regathered only when either pass changed the set of players.
		playersChanged |= UpdatePlayersRespawn();
		playersChanged |= UpdatePlayersJoin();
		if (playersChanged)
		{
			m_cameraBehavior.GatherTargets();
		}

		m_cameraBehavior.OnUpdate();

		if (m_debugCameraOn)
		{
			m_debugCameraTime += Time.deltaTime;

			CameraPose pose;
			// The pose eases from the start pose to the end pose over m_debugCameraDuration
			// seconds, with t clamped at 1; e.g. 4 s into the default 8 s the curve gets 0.5. A
			// duration of 0 or less follows the debug camera's live pose instead.
			if (m_debugCameraDuration > 0.0f)
			{
				pose = CameraPose.Lerp(m_debugCameraStartPose, m_debugCameraEndPose, GFMath.CurvedDistribution(Mathf.Clamp01(m_debugCameraTime / m_debugCameraDuration), GFCurve.EasyOut));
			}
			else
			{
				pose = CameraPose.FromCamera(m_debugCamera);
			}

			CameraManager.instance.SetPose(pose);
		}
		else
		{
			// Resetting while off makes each activation restart the flight from the start pose.
			m_debugCameraTime = 0.0f;
		}

		WaterMeter.instance.OnUpdate();
	}

	private bool UpdatePlayersRespawn()
	{
		bool somethingChanged = false;
		for (int playerIdx = 0; playerIdx < Game.PlayersCount; ++playerIdx)
		{
			if (Game.instance.IsPlayerActive(playerIdx))
			{
				PlayerProfile profile = Game.instance.GetPlayerProfile(playerIdx);
				// The respawn flag is cleared only once a free spawner exists, so a blocked
				// respawn is retried every frame.
				if (profile.m_respawn)
				{
					if (CanRespawnPlayer(playerIdx))
					{
						profile.m_respawn = false;
						RespawnPlayer(playerIdx);
						somethingChanged = true;
					}
				}
			}
		}

		return somethingChanged;
	}

	private bool UpdatePlayersJoin()
	{
		bool somethingChanged = false;
		for (int playerIdx = 0; playerIdx < Game.PlayersCount; ++playerIdx)
		{
			if (Game.instance.IsPlayerActive(playerIdx))
			{
				continue;
			}

			PlayerInputChannel inputChannel = InputPlayers.instance.m_channels[playerIdx];
			// An inactive player joins by pressing Jump and is spawned in the air, the same way as
			// a respawn.
			if (inputChannel.GetButtonDown(JoypadButton.Jump))
			{
				if (CanRespawnPlayer(playerIdx))
				{
					Game.instance.GetPlayerProfile(playerIdx).ActivatePlayer();
					SpawnPlayer(playerIdx, true);
					somethingChanged = true;
				}
			}
		}

		return somethingChanged;
	}

	public override void OnLoseFocus()
	{
		base.OnLoseFocus();
		PauseGame(true);
	}

	public void PauseGame(bool pause)
	{
		m_pause = pause;
		Time.timeScale = pause ? 0.0f : 1.0f;
	}

	private void SpawnPlayers()
	{
		for (int playerIdx = 0; playerIdx < Game.PlayersCount; ++playerIdx)
		{
			if (Game.instance.IsPlayerActive(playerIdx))
			{
				SpawnPlayer(playerIdx);
			}
		}

		Transform playerSpawners = Game.instance.m_sceneAccess.Find("PlayerSpawners").transform;
		playerSpawners.gameObject.SetActive(false);	// To avoid processing it.
	}

	private	void	SpawnPlayer(int idx, bool air = false)
	{
		PlayerProfile profile = Game.instance.m_playerProfiles[idx];
		profile.SpawnPlayer(GetFreeSpawner(), true, air);
	}

	private	void	DespawnPlayer(int idx)
	{
		PlayerProfile profile = Game.instance.m_playerProfiles[idx];
		profile.DespawnPlayer();
	}

	public bool CanRespawnPlayer(int idx) 
	{
		// True whenever GetFreeSpawner finds a spawner; each call rescans from a new random start.
		return GetFreeSpawner() != null;
	}

	public Transform GetFreeSpawner()
	{
		Transform playerSpawners = Game.instance.m_sceneAccess.Find("PlayerSpawners").transform;
		int numPlayerSpawners = playerSpawners.childCount;

		// Scanning starts at a random child and wraps around with the modulo; e.g. with 4 spawners
		// and a start of 2 the order is 2, 3, 0, 1. With no spawners the loop does not run and
		// null is returned.
		int playerSpawnerIdx = Random.Range(0, numPlayerSpawners);	// Start in a random spawn point.
		for (int spawnerIdx = 0; spawnerIdx < numPlayerSpawners; ++spawnerIdx)
		{
			int curSpawnerIdx = (playerSpawnerIdx + spawnerIdx) % numPlayerSpawners;

			Transform playerSpawner = playerSpawners.GetChild(curSpawnerIdx).transform;
			
			Vector3 spawnPos = playerSpawner.position;
			// Spawners below the water surface at their position are skipped.
			if (spawnPos.y < Water.GetWaterLevelAt(spawnPos))
			{
				continue;
			}

			bool hasPlayer = false;
			for (int idx = 0; idx < Game.PlayersCount; ++idx)
			{
				if (Game.instance.IsPlayerActive(idx))
				{
					Player player = Game.instance.GetPlayer(idx);
					if (player)
					{
						Vector3 playerPos = player.transform.position;
						float dist = (playerPos - spawnPos).magnitude;
						// A spawner counts as occupied when any active player stands within 0.8
						// units of it.
						if (dist < 0.8f)
						{
							hasPlayer = true;
							break;
						}
					}
				}
			}

			if (!hasPlayer)
			{
				return playerSpawner;
			}
		}

		return null;
	}

	public	void	RespawnPlayer(int idx)
	{
		DespawnPlayer(idx);
		SpawnPlayer(idx, true);
	}

	public	void	OnBigWaveFinished()
	{
		// The big wave ends the level as a failure unless ark work is already complete, in which
		// case nothing happens here.
		if (!Game.instance.m_progression.HasFinishedArkWork())
		{
			Game.instance.EndLevelSession(false);
		}
	}

	public	void	OnArkFinished()
	{
		Game.instance.EndLevelSession(true);
	}
}
