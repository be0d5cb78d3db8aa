// Stand-in of the Unity engine: IMGUI that the host can click, uGUI and TextMesh Pro components, events.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class GUIStyle
    {
    }

    public class GUISkin
    {
        public GUIStyle button = new GUIStyle(), label = new GUIStyle(), horizontalSlider = new GUIStyle(), horizontalSliderThumb = new GUIStyle();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; set; } = new GUISkin();
        internal static void Reset() { color = Color.white; skin = new GUISkin(); }
    }

    public static class GUILayout
    {
        static readonly List<string> s_clicks = new List<string>();
        static readonly Dictionary<int, float> s_sliders = new Dictionary<int, float>();
        static List<string> s_drawing = new List<string>();
        static int s_sliderIndex;

        /// <summary>Host side: labels, buttons and sliders ("slider:value") drawn in the last OnGUI pass.</summary>
        public static List<string> Drawn { get; private set; } = new List<string>();
        /// <summary>Host side: the button with this label returns true once in the next OnGUI pass.</summary>
        public static void Click(string label) { s_clicks.Add(label); }
        /// <summary>Host side: the index-th HorizontalSlider (0-based, in drawing order) of the next OnGUI pass returns value.</summary>
        public static void SetSlider(int index, float value) { s_sliders[index] = value; }

        internal static void BeginPass() { s_drawing = new List<string>(); s_sliderIndex = 0; }
        internal static void EndPass()
        {
            Drawn = s_drawing;
            s_clicks.Clear();
            s_sliders.Clear();
        }
        internal static void Reset()
        {
            s_clicks.Clear();
            s_sliders.Clear();
            s_drawing = new List<string>();
            Drawn = new List<string>();
            GUI.Reset();
        }

        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void Label(string text, params GUILayoutOption[] options) { s_drawing.Add(text); }
        /// <summary>
        /// Unity's Button returns true when the user clicks it. This stub returns true only for a
        /// label queued by Click. Remove takes that queued entry out, so one Click answers one
        /// drawn button with that label.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            s_drawing.Add(text);
            return s_clicks.Remove(text);
        }
        /// <summary>
        /// Unity's slider follows the user's drag. This stub returns the value SetSlider gave for
        /// its index in this pass, or else the value passed in. It ignores leftValue and
        /// rightValue.
        /// </summary>
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            float v;
            if (s_sliders.TryGetValue(s_sliderIndex++, out v)) value = v;
            s_drawing.Add("slider:" + value.ToString(CultureInfo.InvariantCulture));
            return value;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        List<UnityAction> m_calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_calls.Add(call); }
        public void Invoke() { foreach (UnityAction a in m_calls.ToArray()) a(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        /// <summary>There is no renderer, so no UI element is ever under a pointer.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : EventSystems.UIBehaviour
    {
        static Material s_defaultMaterial;
        public Color color = Color.white;
        public Material m_Material;
        public Material material
        {
            get { return m_Material ?? (s_defaultMaterial ?? (s_defaultMaterial = new Material("Default UI Material"))); }
            set { m_Material = value; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
    }
}
