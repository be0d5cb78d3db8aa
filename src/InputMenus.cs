/*
 * Turns gamepad and keyboard input into nine edge-triggered menu actions indexed by MenuAction.
 * OnUpdate must be called once per frame: it moves each status into m_statusOld and clears it,
 * lets the joysticks and then the keyboard set it again, and zeroes m_time on any change. Pads are
 * numbered 0 to 3 and the keyboard is 4, and m_ownerDevice remembers the last device used. In
 * single-owner mode, once an owner is set, only that device is read.
 */
using UnityEngine;

public class InputMenus : MonoBehaviourSingleton<InputMenus>
{
    /// <summary>
    /// Sized 9 to match the loop bounds below, so MenuAction values must stay under 9.
    /// </summary>
    private InputActionState[] m_actions = new InputActionState[9];

    public bool m_singleOwner;

    public int m_ownerDevice = -1;

    public void OnInit()
    {
    }

    /// <summary>
    /// Copies each status into the old slot without clearing it, so a button still held when this
    /// is called does not count as a new press.
    /// </summary>
    public void PurgeActions()
    {
        for (int i = 0; i < 9; i++)
        {
            m_actions[i].m_statusOld = m_actions[i].m_status;
            m_actions[i].m_source = -1;
        }
    }

    public void OnUpdate()
    {
        for (int i = 0; i < 9; i++)
        {
            m_actions[i].m_statusOld = m_actions[i].m_status;
            m_actions[i].m_status = false;
            m_actions[i].m_source = -1;
        }
        HandleJoysticks();
        HandleKeyboard();
        for (int j = 0; j < 9; j++)
        {
            if (m_actions[j].HasJustHappened())
            {
                // m_time restarts on each press or release.
                m_actions[j].m_time = 0f;
            }
        }
    }

    public void SetSingleOwner(bool singleOwner, int device = -1)
    {
        m_singleOwner = singleOwner;
        m_ownerDevice = device;
    }

    public int GetActionSource(MenuAction a)
    {
        return m_actions[(int)a].m_source;
    }

    /// <summary>
    /// True only in the frame an action goes from off to on, e.g. holding A for three frames yields
    /// true, false, false.
    /// </summary>
    public bool GetAction(MenuAction a)
    {
        if (m_actions[(int)a].m_status)
        {
            return m_actions[(int)a].HasJustHappened();
        }

        return false;
    }

    private void HandleJoysticks()
    {
        // When the keyboard owns a single-owner session, no pad is read at all.
        if (!m_singleOwner || m_ownerDevice != 4)
        {
            // A pad that owns a single-owner session is the only pad read, and ownership is not
            // reassigned here.
            if (m_singleOwner && m_ownerDevice != -1)
            {
                HandleJoystick(m_ownerDevice);
                return;
            }

            // Otherwise all four pads are polled. In single-owner mode the first pad with input
            // becomes the owner and later pads are skipped that frame; in shared mode the last
            // active pad ends up as m_ownerDevice.
            for (int i = 0; i < 4; i++)
            {
                bool handled = HandleJoystick(i);
                if (handled)
                {
                    m_ownerDevice = i;
                    if (m_singleOwner)
                    {
                        break;
                    }
                }
            }
        }
    }

    private bool HandleJoystick(int j)
    {
        // Axis and button names are built per pad, e.g. pad 0 reads J1StickLX and J1ButtonA, so
        // matching entries must exist in the input settings.
        string prefix = $"J{j + 1}";
        bool result = false;
        float axisX = Input.GetAxis(prefix + "StickLX");
        // The threshold is half deflection, and each axis yields at most one direction; negative Y
        // maps to Down.
        if (axisX < -0.5f)
        {
            int index = (int)MenuAction.Left;
            m_actions[index].m_status = true;
            m_actions[index].m_source = j;
            result = true;
        }
        else if (axisX > 0.5f)
        {
            int index = (int)MenuAction.Right;
            m_actions[index].m_status = true;
            m_actions[index].m_source = j;
            result = true;
        }

        float axisY = Input.GetAxis(prefix + "StickLY");
        if (axisY < -0.5f)
        {
            int index = (int)MenuAction.Down;
            m_actions[index].m_status = true;
            m_actions[index].m_source = j;
            result = true;
        }
        else if (axisY > 0.5f)
        {
            int index = (int)MenuAction.Up;
            m_actions[index].m_status = true;
            m_actions[index].m_source = j;
            result = true;
        }

        if (Input.GetButton(prefix + "ButtonA"))
        {
            int index = (int)MenuAction.A;
            m_actions[index].m_status = true;
            m_actions[index].m_source = j;
            result = true;
        }

        if (Input.GetButton(prefix + "ButtonB"))
        {
            int index = (int)MenuAction.B;
            m_actions[index].m_status = true;
            m_actions[index].m_source = j;
            result = true;
        }

        if (Input.GetButton(prefix + "ButtonX"))
        {
            int index = (int)MenuAction.X;
            m_actions[index].m_status = true;
            m_actions[index].m_source = j;
            result = true;
        }

        if (Input.GetButton(prefix + "ButtonY"))
        {
            int index = (int)MenuAction.Y;
            m_actions[index].m_status = true;
            m_actions[index].m_source = j;
            result = true;
        }

        if (Input.GetButton(prefix + "ButtonStart"))
        {
            int index = (int)MenuAction.Start;
            m_actions[index].m_status = true;
            m_actions[index].m_source = j;
            result = true;
        }

        return result;
    }

    private bool HandleKeyboard()
    {
        bool result = false;
        // Keys are skipped entirely when a pad owns a single-owner session.
        if (m_singleOwner && m_ownerDevice != -1 && m_ownerDevice != 4)
        {
            return result;
        }
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            int index = (int)MenuAction.Left;
            m_actions[index].m_status = true;
            m_actions[index].m_source = 4;
            result = true;
        }

        if (Input.GetKey(KeyCode.RightArrow))
        {
            int index = (int)MenuAction.Right;
            m_actions[index].m_status = true;
            m_actions[index].m_source = 4;
            result = true;
        }

        if (Input.GetKey(KeyCode.UpArrow))
        {
            int index = (int)MenuAction.Up;
            m_actions[index].m_status = true;
            m_actions[index].m_source = 4;
            result = true;
        }

        if (Input.GetKey(KeyCode.DownArrow))
        {
            int index = (int)MenuAction.Down;
            m_actions[index].m_status = true;
            m_actions[index].m_source = 4;
            result = true;
        }

        if (Input.GetKey(KeyCode.Return))
        {
            int index = (int)MenuAction.A;
            m_actions[index].m_status = true;
            m_actions[index].m_source = 4;
            result = true;
        }

        if (Input.GetKey(KeyCode.Escape))
        {
            int index = (int)MenuAction.B;
            m_actions[index].m_status = true;
            // Escape sets both B and Start.
            m_actions[index].m_source = 4;
            index = (int)MenuAction.Start;
            m_actions[index].m_status = true;
            m_actions[index].m_source = 4;
            result = true;
        }

        if (Input.GetKey(KeyCode.X))
        {
            int index = (int)MenuAction.X;
            m_actions[index].m_status = true;
            m_actions[index].m_source = 4;
            result = true;
        }

        if (Input.GetKey(KeyCode.Y))
        {
            int index = (int)MenuAction.Y;
            m_actions[index].m_status = true;
            m_actions[index].m_source = 4;
            result = true;
        }

        if (result)
        {
            // The keyboard claims ownership in single-owner mode only when no owner is set; in
            // shared mode it runs after the pads, so it overrides them as the last-used device.
            if (m_singleOwner && m_ownerDevice == -1)
            {
                m_ownerDevice = 4;
            }
            else if (!m_singleOwner)
            {
                m_ownerDevice = 4;
            }
        }

        return result;
    }
}
