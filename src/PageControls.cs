/*
 * Drives the controls settings page, where each player's panel shows and edits that player's saved
 * input setup. The page keeps one focused panel and one focused row. Navigation moves that focus
 * and redraws the affected panels. The action handlers cycle the focused value in Config, then
 * ChangeConfig saves it, rebinds the player's input channel and redraws the panel. OnUpdate
 * refreshes connection markers and tilts panels from gamepad stick input. PageDetectControl reads
 * the focused panel and calls ChangeConfig after it detects a device.
 */
using UnityEngine;
using UnityEngine.UI;

public class PageControls : PageBase
{
    /// <summary>
    /// Keeps the first constructed instance, so PageDetectControl can reach this page's focus and
    /// ChangeConfig.
    /// </summary>
    public static PageControls instance;

    /// <summary>
    /// Indexed directly by m_deviceMapping, so it needs one sprite for every mapping value the
    /// config can hold.
    /// </summary>
    public Sprite[] m_deviceSprites;

    /// <summary>
    /// Index of the focused player panel, kept in 0..3 by OnSelectLeft and OnSelectRight.
    /// </summary>
    private int m_focusPanel = 0;
    /// <summary>
    /// Focused row inside the panel, 0..3: device, scheme, alignment, smoothing. It is shared by
    /// all panels, so moving left or right keeps the same row.
    /// </summary>
    private int m_focusSelection = 0;

    /// <summary>
    /// Chooses where OnBack goes. It is set at the end of OnOpen from the page that was open
    /// before.
    /// </summary>
    private bool m_cameFromMainPage = false;

    //--------------------------------------------------

    public PageControls()
    {
        // Only the first instance is kept; any later one just logs a warning and leaves instance
        // pointing at the first.
        if (instance == null)
            instance = this;
        else
            Debug.Log("Singleton warning: " + GetType().ToString());
    }

    //--------------------------------------------------

    public override void OnOpen()
    {
        base.OnOpen();

        // update all channels connections
        InputPlayers.instance.CheckAllChannelsConnections(true);

        // set all panels
        for (var i = 0; i < Game.PlayersCount; i++)
        {
            // Every panel is fully redrawn on open, so panels reflect any config changed while the
            // page was closed.
            SetPanel(i);
            SetPanelConnection(i);
            SetPanelPhoto(i);
        }

        // check if came from main page (or profile edition)
        m_cameFromMainPage = UIManager.instance.m_lastPage == "PageMain";
    }
    
    //--------------------------------------------------

    public override void OnGainFocus()
    {
        base.OnGainFocus();

        // make all panels visible again (they could've dissapear while detecting player controls)
        for (var i = 0; i < Game.PlayersCount; i++)
        {
            // OnDetectControl hides all panels except the focused one; this undoes that when the
            // page regains focus.
            var panel = transform.FindChild("PlayerControls" + (i + 1));
            panel.gameObject.SetActive(true);
        }   
    }
    
    //--------------------------------------------------

    public void OnBack()
    {
        // Returning from the main page reopens it through ChangePage; otherwise the page is closed
        // and the previous one is shown again.
        if (m_cameFromMainPage)
            UIManager.instance.ChangePage("PageMain", true, true);
        else
            UIManager.instance.ClosePage();
    }

    //--------------------------------------------------

    public override void OnUpdate()
    {
        // Connection markers are redrawn only when CheckAllChannelsConnections(false) returns
        // true, but the stick tilt runs every frame.
        base.OnUpdate();

        // refresh all panels that needing connection updates
        if (InputPlayers.instance.CheckAllChannelsConnections(false))
            for (var i = 0; i < Game.PlayersCount; i++)
                SetPanelConnection(i);

        // check all shake preview animations (if there are connected controls)
        for (var i = 0; i < Game.PlayersCount; i++)
            ShakeControl(i);
    }

    //--------------------------------------------------

    public int GetCurrentPanel()
    {
        // Read by PageDetectControl to know which player's config and input channel to overwrite.
        return m_focusPanel;
    }
    
    //--------------------------------------------------

    private void SetPanel(int pl)
    {
        // cfg is read here only, to build the visuals; edits happen in the OnChange handlers.
        ConfigDataControls cfg = Config.instance.m_data.m_controls[pl];

        // get all needed variables
        Transform panel   = transform.FindChild("PlayerControls" + (pl + 1));
        Transform bgn     = panel.FindChild("Background");
        Transform bgf     = panel.FindChild("BackgroundFocus");
        Image     device  = panel.FindChild("Device").GetComponent<Image>();
        Text      text    = panel.FindChild("Text").GetComponent<Text>();
        // Only the focused panel shows the focus background and the row highlight.
        bool      isFocus = (m_focusPanel == pl);

        // set panel background (focused or not)
        bgn.gameObject.SetActive(!isFocus);
        bgf.gameObject.SetActive( isFocus);

        // set panel device sprite
        device.sprite = m_deviceSprites[cfg.m_deviceMapping];

        // generate panel text configuration
        string[] schemes = { "main scheme", "left scheme", "right scheme" };
        string[] alignes = { "unaligned", "aligned" };
        string[] smooths = { "smooth", "8D", "4D" };

        string text_string = string.Empty;
        string text_focusI = "<color=white>";
        string text_focusO = "</color>";

        // Unfocused panels use -1, which matches none of the row checks below, so no line is
        // wrapped in the white color tag.
        int focusSelection = isFocus ? m_focusSelection : -1;

        // - control index
        if (focusSelection == 0)
            text_string += text_focusI;
        // The mapping packs group*3+scheme. Group 0 is a gamepad, shown with its 1-based index;
        // any other group is shown as keyboard. For example, mapping 4 gives 4/3 = 1, so the line
        // reads keyboard.
        text_string += (cfg.m_deviceMapping / 3 == 0 ? "gamepad " + (cfg.m_deviceIndex + 1) : "keyboard");
        if (focusSelection == 0)
            text_string += text_focusO;
        text_string += "\n";
        
        if (focusSelection == 1)
            text_string += text_focusI;
        // The scheme is the remainder. For example, mapping 4 gives 4%3 = 1, so the line reads
        // left scheme.
        text_string += schemes[cfg.m_deviceMapping % 3];
        if (focusSelection == 1)
            text_string += text_focusO;
        text_string += "\n";
        
        if (focusSelection == 2)
            text_string += text_focusI;
        // m_moveAligned must be 0 or 1 and m_moveSmooth 0..2 to index these arrays.
        // OnChangeAligned and OnChangeSmooth keep them cycling within those ranges.
        text_string += alignes[cfg.m_moveAligned];
        if (focusSelection == 2)
            text_string += text_focusO;
        text_string += "\n";
        
        if (focusSelection == 3)
            text_string += text_focusI;
        text_string += smooths[cfg.m_moveSmooth];
        if (focusSelection == 3)
            text_string += text_focusO;

        text.text = text_string;
        text.color = Color.black;

        // update panel selection lightbox position
        SetPanelSelection(pl);
    }
    
    //--------------------------------------------------

    private void SetPanelConnection(int p)
    {
        var panel = transform.FindChild("PlayerControls" + (p + 1));
        var disconnected = panel.FindChild("Disconnected");

        // query for channel connection status
        int connection = InputPlayers.instance.GetInputChannelConnection(p);
        
        // enable/disable disconnected text
        if (p != -1)
            disconnected.gameObject.SetActive(connection == 0);
    }
    
    //--------------------------------------------------

    private void SetPanelPhoto(int p)
    {
        var panel = transform.FindChild("PlayerControls" + (p + 1));
        var photo = panel.FindChild("Photo");

        // setup profile avatar image
        int avatarIndex = Game.instance.GetPlayerProfile(p).m_avatarIndex;
        if (p != -1)
            photo.GetComponent<Image>().sprite = Resources.Load<Sprite>("PlayersPhotos/player_photo_" + (avatarIndex + 1).ToString("00"));
    }
    
    //--------------------------------------------------

    private void SetPanelSelection(int p)
    {
        Transform panel     = transform.FindChild("PlayerControls" + (p + 1));
        RectTransform frame = panel.FindChild("Selection").GetComponent<RectTransform>();

        if (m_focusPanel == p)
        {
            float frameOffset   = frame.sizeDelta.y;
            // The frame steps down one frame height per row from -76. For example, with a frame
            // height of 20, row 2 gives y = -76 - 40 = -116.
            frame.anchoredPosition = new Vector2(0, -76 - m_focusSelection * frameOffset);
            frame.gameObject.SetActive(true);
        }
        else
            frame.gameObject.SetActive(false);
    }

    //--------------------------------------------------

    public void OnSelectLeft()
    {
        // Both the newly focused panel and the one to its right are redrawn, so the old panel
        // loses its highlight.
        if (m_focusPanel > 0)
        {
            m_focusPanel--;

            SetPanel(m_focusPanel);
            SetPanel(m_focusPanel + 1);
        }
    }
    
    //--------------------------------------------------
    
    public void OnSelectRight()
    {
        // The upper bound is fixed at panel index 3 rather than taken from Game.PlayersCount.
        if (m_focusPanel < 3)
        {
            m_focusPanel++;

            SetPanel(m_focusPanel);
            SetPanel(m_focusPanel - 1);
        }
    }
    
    //--------------------------------------------------

    public void OnSelectUp()
    {
        // Only the focused panel is redrawn, since the row change affects just its text and
        // selection frame.
        if (m_focusSelection > 0)
        {
            m_focusSelection--;

            SetPanel(m_focusPanel);
        }
    }

    //--------------------------------------------------
    
    public void OnSelectDown()
    {
        // Row 3 is the last of the four text lines SetPanel builds.
        if (m_focusSelection < 3)
        {
            m_focusSelection++;

            SetPanel(m_focusPanel);
        }
    }
    
    //--------------------------------------------------

    public void OnDetectControl()
    {
        // hide all panels, but focus one
        for (var i = 0; i < Game.PlayersCount; i++)
        {
            // OnGainFocus makes these panels visible again once the detect page closes.
            var panel = transform.FindChild("PlayerControls" + (i + 1));
            panel.gameObject.SetActive(m_focusPanel == i);
        }

        // send player to detect their controls
        UIManager.instance.OpenPage("PageDetectControl");
    }
    
    //--------------------------------------------------

    public void OnAction()
    {
        // generic selected configuration item action
        switch (m_focusSelection)
        {
            // Each case matches a row of the panel text; m_focusSelection never leaves 0..3, so
            // the switch has no default.
            case 0:
                OnChangeDevice();
                break;
            case 1:
                OnChangeScheme();
                break;
            case 2:
                OnChangeAligned();
                break;
            case 3:
                OnChangeSmooth();
                break;
        }
    }

    //--------------------------------------------------

    public void OnChangeDevice()
    {
        // The device is cycled on a 0..4 selector: 0..3 are gamepad indexes and 4 is the keyboard.
        // The scheme part is preserved.
        ConfigDataControls cfg = Config.instance.m_data.m_controls[m_focusPanel];

        // retrieve internal mapping group (gamepad or keyboard), the joystick index and the control scheme
        int groupMapping  = cfg.m_deviceMapping / 3;
        int schemeMapping = cfg.m_deviceMapping % 3;
        int deviceIndex   = cfg.m_deviceIndex;

        // number of available devices
        int numDevices = 5;

        // cycle the selector
        int selector = (groupMapping == 0 ? deviceIndex : numDevices - 1);
        // Example: gamepad index 3 gives selector 3, then 4, so the group becomes 1 (keyboard)
        // with index 0. From the keyboard, selector 4 wraps to 0, which is gamepad 1.
        selector = (selector + 1) % numDevices;

        // set back the group and joystick index
        groupMapping = (selector < numDevices - 1 ? 0 : 1);
        deviceIndex = (groupMapping == 0 ? selector : 0);
        cfg.m_deviceMapping = groupMapping * 3 + schemeMapping;
        cfg.m_deviceIndex = deviceIndex;

        ChangeConfig();
    }

    //--------------------------------------------------

    public void OnChangeScheme()
    {
        ConfigDataControls cfg = Config.instance.m_data.m_controls[m_focusPanel];

        // retrieve internal mapping group (gamepad or keyboard), the joystick index and the control scheme
        int groupMapping  = cfg.m_deviceMapping / 3;
        // Only the scheme cycles, inside the current group. For example, mapping 5 (keyboard,
        // scheme 2) becomes 1*3 + 0 = 3.
        int schemeMapping = cfg.m_deviceMapping % 3;

        // number of available schemes
        int numSchemes = 3;

        // cycle it
        schemeMapping = (schemeMapping + 1) % numSchemes;

        // set back mapping variables
        cfg.m_deviceMapping = groupMapping * 3 + schemeMapping;

        ChangeConfig();
    }

    //--------------------------------------------------

    public void OnChangeAligned()
    {
        // Alternates m_moveAligned between 0 and 1.
        ConfigDataControls cfg = Config.instance.m_data.m_controls[m_focusPanel];

        // cycle it
        cfg.m_moveAligned = (cfg.m_moveAligned + 1) % 2;

        ChangeConfig();
    }
    
    //--------------------------------------------------

    public void OnChangeSmooth()
    {
        // Cycles m_moveSmooth 0, 1, 2, 0, matching the smooth, 8D and 4D labels in SetPanel.
        ConfigDataControls cfg = Config.instance.m_data.m_controls[m_focusPanel];

        // cycle it
        cfg.m_moveSmooth = (cfg.m_moveSmooth + 1) % 3;

        ChangeConfig();
    }
    
    //--------------------------------------------------

    public void ChangeConfig()
    {
        // The order is save, rebind, redraw. The connection marker is refreshed last, after the
        // channel has been reassigned.
        Config.instance.SaveConfig();

        ApplyPlayerConfig(m_focusPanel);

        SetPanel(m_focusPanel);
        SetPanelConnection(m_focusPanel);
    }

    //--------------------------------------------------

    public static void ApplyPlayerConfig(int idx)
    {
        // The player's channel is released before it is reassigned, so the player's own old
        // binding cannot block the new device and mapping.
        ConfigDataControls cfg = Config.instance.m_data.m_controls[idx];

        // refresh connection, to avoid setting a controller that's being use
        InputPlayers.instance.UnassignInputChannel(idx);

        // assign input channel again
        InputPlayers.instance.AssignInputChannel(idx, cfg.m_deviceIndex, cfg.m_deviceMapping, true);
    }

    //--------------------------------------------------

    public static void ApplyAllPlayerConfigs()
    {
        // apply all player controls configurations
        for (var i = 0; i < Game.PlayersCount; i++)
            ApplyPlayerConfig(i);
    }

    //--------------------------------------------------

    public static void ApplyCustomPlayerConfig(int idx, int deviceIndex, int deviceMapping, int moveAligned, int moveSmooth)
    {
        // Overwrites all four settings in memory and rebinds the channel. SaveConfig is not called
        // here.
        ConfigDataControls cfg = Config.instance.m_data.m_controls[idx];

        cfg.m_deviceIndex = deviceIndex;
        cfg.m_deviceMapping = deviceMapping;
        cfg.m_moveAligned = moveAligned;
        cfg.m_moveSmooth = moveSmooth;

        ApplyPlayerConfig(idx);
    }
    
    //--------------------------------------------------

    private void ShakeControl(int idx)
    {
        // check if there are any gamepad with the corresponding index connected
        var channels = InputPlayers.instance.m_channels;
        // Every channel bound to a joystick whose device index equals idx is matched. That
        // channel's index i picks which panel tilts.
        for (var i = 0; i < channels.Length; i++)
        {
            var channel = channels[i];
            if (channel.m_deviceIndex == idx && channel.m_mapping.m_device == InputDevice.Joystick)
            {
                float value = Input.GetAxis("J" + (idx + 1) + "StickRX");

                // shake it!!!!
                var panel = transform.FindChild("PlayerControls" + (i + 1));
                var angles = panel.localRotation.eulerAngles;
                // The right stick X axis maps to a z rotation of up to 6 degrees either way. For
                // example, an axis value of 0.5 tilts the panel 3 degrees.
                angles.z = value * 6f;
                panel.localRotation = Quaternion.Euler(angles);
            }
        }
    }
}
