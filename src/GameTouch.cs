/*
 * Per-pointer record that InputTouch keeps for a mouse button or a finger, keyed by m_id.
 */
using UnityEngine;

public class GameTouch
{
    public int m_id;

    public Vector2 m_position;

    public Vector2 m_originalPosition;

    public bool m_uiTouch;

    public bool m_justTouched;

    public bool m_fresh;
}
