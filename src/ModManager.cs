/*
 * Holds the modules assigned in the inspector, initialises all of them in OnInit, starts and stops
 * them by GameObject name, and passes its own OnUpdate on only to running ones. Names are matched
 * exactly and the first match wins, while an unknown name is ignored.
 */
using UnityEngine;

public class ModManager : MonoBehaviourSingleton<ModManager>
{
	public ModBase[] m_mods;

	public void OnInit()
	{
		InitAllMods();
	}

	private void InitAllMods()
	{
        foreach (ModBase modBase in m_mods)
        {
            modBase.OnInit();
        }
    }

	public void StartMod(string name)
	{
		ModBase modBase = FindMod(name);
		if (modBase)
		{
			modBase.OnStart();
		}
	}

	public void StopMod(string name)
	{
		ModBase modBase = FindMod(name);
		if (modBase)
		{
			modBase.OnStop();
		}
	}

	public ModBase FindMod(string name)
	{
        foreach (ModBase modBase in m_mods)
        {
            if (modBase.name == name)
            {
                return modBase;
            }
        }

        return null;
    }

	public void OnUpdate()
	{
        foreach (ModBase modBase in m_mods)
        {
            if (modBase.m_running)
            {
                modBase.OnUpdate();
            }
        }
    }
}
