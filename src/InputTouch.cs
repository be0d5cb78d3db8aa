/*
 * Merges mouse buttons and touchscreen fingers into a list of GameTouch records that persists
 * across frames. OnInit must run before OnUpdate does anything. Each OnUpdate clears the per-frame
 * flags, refreshes or creates a record for every active pointer, drops records not seen this
 * frame, and reports new non-UI touches to App.instance.OnBeginTouch. Whether a touch is on UI is
 * decided once, when it starts, by raycasting through the EventSystem, and while any touch is on
 * UI all other touches are dropped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class InputTouch : MonoBehaviourSingleton<InputTouch>
{
    [System.NonSerialized]
    public EventSystem m_eventSystem;

    private List<GameTouch> m_touches;

    private bool m_started;

    public void OnInit()
    {
        m_started = false;
        if (GameObject.Find("EventSystem") != null)
        {
            m_eventSystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();
        }

        if (m_eventSystem)
        {
            m_eventSystem.enabled = true;
        }

        m_touches = new List<GameTouch>();
        // Turned off so a finger is not reported twice, once as a touch and once as a simulated
        // mouse button.
        Input.simulateMouseWithTouches = false;
        m_started = true;
    }

    public bool IsTouchValid(int id)
    {
        foreach (GameTouch gameTouch in m_touches)
        {
            if (gameTouch.m_id == id)
            {
                return true;
            }
        }

        return false;
    }

    public bool GetGameTouch(int id, ref GameTouch touch)
    {
        foreach (GameTouch gameTouch in m_touches)
        {
            if (gameTouch.m_id == id)
            {
                touch = gameTouch;
                return true;
            }
        }

        touch = null;
        return false;
    }

    public void OnUpdate()
    {
        if (!m_started)
        {
            return;
        }
        if (m_touches == null)
        {
            m_touches = new List<GameTouch>();
        }
        foreach (GameTouch gameTouch in m_touches)
        {
            gameTouch.m_fresh = false;
            gameTouch.m_justTouched = false;
        }
        UpdateMouseTouch();
        UpdateMultiTouch();
        GameTouch uiTouch = null;
        // Picks the first UI touch in list order; only that one survives the filter below.
        foreach (GameTouch gameTouch in m_touches)
        {
            if (gameTouch.m_uiTouch)
            {
                uiTouch = gameTouch;
                break;
            }
        }
        for (int i = 0; i < m_touches.Count; i++)
        {
            GameTouch current = m_touches[i];
            bool remove = false;
            if (!current.m_fresh)
            {
                remove = true;
            }
            else if (uiTouch != null)
            {
                // Every touch other than the chosen UI touch is removed; a removed touch that is
                // still held comes back next frame as a new record with m_justTouched set.
                if (!current.m_uiTouch || current != uiTouch)
                {
                    remove = true;
                }
            }
            if (remove)
            {
                m_touches.Remove(current);
                // Steps back because Remove shifts the later items down.
                i--;
            }
            else if (current.m_justTouched && !current.m_uiTouch)
            {
                App.instance.OnBeginTouch(current);
            }
        }
    }

    private void UpdateMouseTouch()
    {
        if (Input.GetMouseButton(0))
        {
            // Mouse buttons use negative ids, -1 for left and -2 for right, so they cannot clash
            // with finger ids.
            UpdateTouch(-1, Input.mousePosition);
        }

        if (Input.GetMouseButton(1))
        {
            UpdateTouch(-2, Input.mousePosition);
        }
    }

    private void UpdateMultiTouch()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            UpdateTouch(touch.fingerId, touch.position);
        }
    }

    private void UpdateTouch(int id, Vector2 pos)
    {
        GameTouch touch = null;
        GetGameTouch(id, ref touch);
        if (touch == null)
        {
            bool overUI = false;
            PointerEventData pointerEventData = new PointerEventData(m_eventSystem);
            pointerEventData.position = pos;
            List<RaycastResult> list = new List<RaycastResult>();
            // Without an EventSystem the list stays empty, and every touch counts as a game touch.
            if (m_eventSystem)
            {
                m_eventSystem.RaycastAll(pointerEventData, list);
            }

            overUI = list.Count > 0;
            touch = new GameTouch
            {
                m_id = id,
                m_originalPosition = pos,
                m_justTouched = true,
                m_uiTouch = overUI
            };
            m_touches.Add(touch);
        }
        // Position updates every frame, while m_originalPosition keeps the start point.
        touch.m_position = pos;
        touch.m_fresh = true;
    }
}
