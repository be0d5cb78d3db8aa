/*
 * Binds one player to an input device and mapping, and turns Unity input axes into per-frame
 * action states with key repeat. Game calls UpdateActionsStates once per frame for assigned
 * channels, and the getters then read the stored states.
 */
using UnityEngine;

public class PlayerInputChannel
{
    public PlayerActionMapping m_mapping;
    public const float TimeRep = 0.3f; // time before a repetition occurs (repetition of DetectActionStates)
    public int m_deviceIndex = -1; // index in InputDevice enum
    public PlayerActionState[] m_actions = new PlayerActionState[PlayerAction.Count];
    /// <summary>
    /// Set to 1 by UpdateActionsStates when any action goes from released to pressed; Assign and
    /// Unassign reset it to -1.
    /// </summary>
    public int m_connected = -1; // -1 for unknown, 0 for no, 1 for yes (from auto detecting of key pressing)

    public bool IsAssigned()
    {
        return m_deviceIndex != -1;
    }

    public void Assign(int deviceIndex, PlayerActionMapping mapping)
    {
        m_deviceIndex = deviceIndex;
        m_mapping = mapping;
        m_connected = -1;
    }

    public void Unassign()
    {
        m_deviceIndex = -1;
        m_connected = -1;
    }

    public float GetMove(int action)
    {
        return m_actions[action].m_analog;
    }

    public float GetMoveRep(int action)
    {
        return m_actions[action].m_statusRep ? m_actions[action].m_analog : 0.0f;
    }

    public bool GetButton(int action)
    {
        // True on every frame the input is held, because m_status is recomputed from the axes each
        // frame.
        return m_actions[action].m_status;
    }

    public bool GetButtonRep(int action)
    {
        return m_actions[action].m_statusRep;
    }

    public bool GetButtonDown(int action)
    {
        // True only on the frame the action changes from released to pressed.
        return m_actions[action].m_status && m_actions[action].HasJustHappened();
    }

    // Compare the current state of the actions to the last ones, update the actions and get ready to fire them away, still without consumption
    public void UpdateActionsStates()
    {
        // Joystick axis names get J plus the one-based device index in front of the mapping key,
        // so device 0 gives prefix J1. Keyboard keys are used as named.
        string prefix = (m_mapping.m_device == InputDevice.Joystick) ? ("J" + (m_deviceIndex + 1)) : string.Empty;

        // Reset
        for (int i = 0; i < PlayerAction.Count; i++)
        {
            // The previous status is saved before clearing, which is what HasJustHappened compares
            // against.
            m_actions[i].m_statusOld = m_actions[i].m_status;
            m_actions[i].m_status = false;
            m_actions[i].m_statusRep = false;
            m_actions[i].m_analog = 0.0f;
        }

        // Read
        float horz = Input.GetAxis(prefix + m_mapping.m_keys[0]);
        if (horz != 0.0f)
        {
            m_actions[PlayerAction.MoveH].m_status = true;
            m_actions[PlayerAction.MoveH].m_analog = horz;
        }
        float vert = Input.GetAxis(prefix + m_mapping.m_keys[1]);
        if (vert != 0.0f)
        {
            m_actions[PlayerAction.MoveV].m_status = true;
            m_actions[PlayerAction.MoveV].m_analog = vert;
        }
        // A button counts as pressed only for a positive axis value, and it then reports analog 1.
        if (Input.GetAxis(prefix + m_mapping.m_keys[2]) > 0.0f)
        {
            m_actions[PlayerAction.Action1].m_status = true;
            m_actions[PlayerAction.Action1].m_analog = 1.0f;
        }
        if (Input.GetAxis(prefix + m_mapping.m_keys[3]) > 0.0f)
        {
            m_actions[PlayerAction.Action2].m_status = true;
            m_actions[PlayerAction.Action2].m_analog = 1.0f;
        }

        // Dual joysticks as in left/right
        if (m_mapping.m_keys.Length == 6)
        {
            horz = Input.GetAxis(prefix + m_mapping.m_keys[4]);
            if (horz != 0.0f)
            {
                m_actions[PlayerAction.MoveH].m_status = true;
                m_actions[PlayerAction.MoveH].m_analog = horz;
            }
            vert = Input.GetAxis(prefix + m_mapping.m_keys[5]);
            if (vert != 0.0f)
            {
                m_actions[PlayerAction.MoveV].m_status = true;
                m_actions[PlayerAction.MoveV].m_analog = vert;
            }
        }

        // Repete
        for (int i = 0; i < PlayerAction.Count; i++)
        {
            bool justPressed = false; // annoying connected flag is annoying

            // A change restarts the repeat timer. While the action stays held, m_statusRep turns
            // true again on the first frame more than 0.3 s after the last repeat. A press at 0 s
            // therefore repeats just after 0.3 s, 0.6 s and so on.
            if (m_actions[i].HasJustHappened())
            {
                m_actions[i].m_time = Time.time;
                m_actions[i].m_timeRep = Time.time;
                m_actions[i].m_statusRep = m_actions[i].m_status;
                justPressed |= m_actions[i].m_status;
            }
            else if (m_actions[i].m_status && Time.time - m_actions[i].m_timeRep > TimeRep)
            {
                m_actions[i].m_timeRep = Time.time;
                m_actions[i].m_statusRep = true;
            }
            if (justPressed)
            {
                m_connected = 1;
            }
        }
    }

}
