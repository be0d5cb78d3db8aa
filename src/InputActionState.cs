/*
 * State of one menu action across two frames: HasJustHappened is true on any change, press or
 * release, so callers also check m_status; m_source records which device set it.
 */
using UnityEngine;

public struct InputActionState
{
    public bool m_status;

    public bool m_statusOld;

    public float m_analog;

    public float m_time;

    public int m_source;

    public bool HasJustHappened()
    {
        return m_status != m_statusOld;
    }

    public void Reset()
    {
        m_status = false;
        m_statusOld = false;
        m_analog = 0f;
        m_time = 0f;
    }
}
