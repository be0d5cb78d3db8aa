using System;
using UnityEngine;

/// <summary>
/// Action indices into PlayerActionState arrays. Count sizes those arrays, and None means no
/// action.
/// </summary>
public class PlayerAction
{
    public const int None = -1;
    public const int MoveH = 0;
    public const int MoveV = 1;
    public const int Action1 = 2;
    public const int Action2 = 3;
    /// <summary>
    /// Must stay one past the last action index.
    /// </summary>
    public const int Count = 4;
}

public struct PlayerActionState
{
    /// <summary>
    /// HasJustHappened, JustPressed and JustReleased compare m_status with m_statusOld, the
    /// previous frame's value.
    /// </summary>
    [NonSerialized]public bool m_status;             // current frame, only true if the action events has just ocurred, else it's always false
    [NonSerialized]public bool m_statusRep;          // current frame, always true if the button/action is pressed even if it's just a repetition, so it acts like a key kept pressed (useful for move actions for example)
    public bool m_statusOld;            // previous frame, used to detect if an event has happened
    public float m_analog;              // for analog sticks or controllers, the value should be [-1;+1]
    public float m_time;                // time elapsed since last event
    public float m_timeRep;             // time elapsed since last repeat

    public bool HasJustHappened()
    {
        // True on both a press and a release.
        return m_status != m_statusOld;
    }

    public bool JustPressed()
    {
        return m_status && !m_statusOld;
    }

    public bool JustReleased()
    {
        return !m_status && m_statusOld;
    }

    /// <summary>
    /// Old and current status get the same value, so HasJustHappened is false right after a reset.
    /// </summary>
    public void Reset(bool value)
    {
        m_statusOld = value;
        m_status = value;
        m_statusRep = value;
        m_analog = value ? 1.0f : 0.0f;
        m_time = Time.time;
        m_timeRep = 1.0f;
    }
}

/// <summary>
/// The names the players' scripts read the actions under.
/// </summary>
public enum PlayerInput
{
    MoveH = PlayerAction.MoveH,
    MoveV = PlayerAction.MoveV,
    BottomRight = PlayerAction.Action1,
    BottomLeft = PlayerAction.Action2
}

public enum ActionID
{
    Assign = PlayerAction.Action1
}

public class JoypadButton
{
    public const int Jump = PlayerAction.Action1;
}
