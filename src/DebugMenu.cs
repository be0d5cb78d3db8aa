/*
 * Immediate-mode debug overlay toggled by F1. Other code registers drawing callbacks each frame
 * through Add, and OnGUI runs them inside an area covering the left third of the screen while the
 * menu is open. Registration lasts one frame: the first Add in a new frame clears the previous
 * frame's list, so callers re-register on every frame they want to appear. Group, Label, Button
 * and Slider are helpers for those callbacks, and Group keeps its open or closed state in a static
 * dictionary keyed by name.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugMenu : MonoBehaviourSingleton<DebugMenu>
{
    public delegate void DebugMenuFunction();

    public GUIStyle m_style;

    public GUIStyle m_styleSlider;

    public GUIStyle m_styleThumb;

    private static int m_frameCount;

    private static bool m_active = false;

    private static Dictionary<string, bool> m_groups = new Dictionary<string, bool>();

    private static List<DebugMenuFunction> m_functions = new List<DebugMenuFunction>();

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F1))
        {
            m_active = !m_active;
            // Holding Left Shift and Left Control while pressing F1 also flips Config.DevMode, on
            // top of toggling the menu.
            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl))
            {
                Config.DevMode = !Config.DevMode;
            }
        }
    }

    private void OnGUI()
    {
        if (m_active)
        {
            // The skin is overwritten with the inspector styles on every GUI pass while open, and
            // the previous styles are not restored after drawing.
            GUI.skin.button = m_style;
            GUI.skin.horizontalSlider = m_styleSlider;
            GUI.skin.horizontalSliderThumb = m_styleThumb;
            GUI.skin.label = m_style;
            GUILayout.BeginArea(new Rect(0f, 0f, Screen.width / 3, Screen.height));
            foreach (DebugMenuFunction function in m_functions)
            {
                function();
            }

            GUILayout.EndArea();
        }
    }

    public static void Add(DebugMenuFunction f)
    {
        // Time.frameCount differs from the stored value only on the first Add of a frame, so
        // callbacks from earlier frames are dropped; if nothing calls Add in a frame, the old list
        // stays and keeps being drawn.
        if (m_frameCount != Time.frameCount)
        {
            m_frameCount = Time.frameCount;
            m_functions.Clear();
        }

        m_functions.Add(f);
    }

    public static bool Open()
    {
        return m_active;
    }

    public static bool Group(string name)
    {
        bool val = false;
        // A name seen for the first time starts collapsed (false); the button below toggles and
        // stores it, and the return value tells the caller whether to draw the group's contents.
        if (!m_groups.TryGetValue(name, out val))
        {
            m_groups.Add(name, val);
        }

        GUI.color = Color.yellow;
        if (GUILayout.Button(name))
        {
            val = !val;
            m_groups[name] = val;
        }

        GUI.color = Color.white;
        return val;
    }

    public static void Label(string name)
    {
        GUILayout.Label(name);
    }

    public static bool Button(string name)
    {
        return GUILayout.Button(name);
    }

    public static float Slider(float value, float min, float max, float step)
    {
        value = GUILayout.HorizontalSlider(value, min, max);
        // Snaps down to the step grid from min, e.g. min 0, step 0.25, raw 0.6 gives 0.5. The small
        // margin keeps a value already on the grid from losing a step to float error. A step of
        // zero divides by zero.
        value = min + Mathf.Floor((value - min) / step + 0.001f) * step;
        return value;
    }
}
