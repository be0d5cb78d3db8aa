/*
 * Opens the main menu: starts default music, applies every player's control config, shows the main
 * subscene instead of the avatar one, writes the version label and returns menu input to shared
 * ownership.
 */
using UnityEngine;

public class PageMenu : PageBase
{
	public override void OnOpen()
	{
		base.OnOpen();

		AudioManager.instance.PlayMusic(MusicID.Default, true);

		PageControls.ApplyAllPlayerConfigs();

		Game.instance.m_sceneAccess.Find("SubsceneMain").SetActive(true);
		Game.instance.m_sceneAccess.Find("SubsceneAvatars").SetActive(false);

		Game.instance.m_sceneAccess.Find("Alpha").GetComponent<UnityEngine.UI.Text>().text = "ALPHA DEMO  v" + Application.version + " " + Config.instance.BuildName;

		InputMenus.instance.SetSingleOwner(false);
	}

	public override void OnClose()
	{
		base.OnClose();
	}

	public static void ShowFog(bool mainFog)
	{
		// Exactly one of the two fog objects is active at a time.
		Game.instance.m_sceneAccess.Find("FogMain").SetActive(mainFog);
		Game.instance.m_sceneAccess.Find("FogAvatars").SetActive(!mainFog);
	}
}
