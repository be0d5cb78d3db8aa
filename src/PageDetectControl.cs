using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Waits for the player on the focused control panel to press an input, then stores the detected
/// device in that player's config.
/// </summary>
public class PageDetectControl : PageBase
{
    public PageDetectControl()
	{

	}

    //--------------------------------------------------

    public override void OnUpdate()
    {
        base.OnUpdate();

        int pl = PageControls.instance.GetCurrentPanel();
        // Returns true only on the frame a device gets assigned to channel pl; the code below runs
        // once per detection.
        if (InputPlayers.instance.ManuallyAssignInputChannel(pl))
        {
            ConfigDataControls cfg = Config.instance.m_data.m_controls[pl];
            PlayerInputChannel channel = InputPlayers.instance.m_channels[pl];

            // set current device configuration
            cfg.m_deviceIndex = channel.m_deviceIndex;
            // The mapping is stored as its index, in the same packed group*3+scheme form that
            // PageControls decodes.
            cfg.m_deviceMapping = InputPlayers.instance.GetMappingIndex(channel.m_mapping);

            // save changes
            PageControls.instance.ChangeConfig();

            // avoid processing the action that kicked the detect control procedure
            InputMenus.instance.PurgeActions();

            // back to settings!
            UIManager.instance.ClosePage();
        }
    }
}
