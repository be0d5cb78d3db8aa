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
        ModBase[] mods = m_mods;
        for (int i = 0; i < mods.Length; i++)
        {
            mods[i].OnInit();
        }
    }

	/// <summary>
	/// Unknown names are silently ignored.
	/// </summary>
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
        ModBase[] mods = m_mods;
        foreach (ModBase modBase in mods)
        {
            // Matches on the GameObject name, so duplicate names resolve to the first in the
            // array.
            if (modBase.name == name)
            {
                return modBase;
            }
        }

        return null;
    }

	public void OnUpdate()
	{
        ModBase[] mods = m_mods;
        foreach (ModBase modBase in mods)
        {
            if (modBase.m_running)
            {
                modBase.OnUpdate();
            }
        }
    }
}
