/*
 * Gives sole menu input to the player whose Start press opened the pause.
 */
using UnityEngine;

public class PagePause : PageBase
{
	public override void OnOpen()
	{
		base.OnOpen();

		int playerIdx = InputMenus.instance.GetActionSource(MenuAction.Start);
		InputMenus.instance.SetSingleOwner(true, playerIdx);
	}
}
