/*
 * Shows an averaged frame rate on a UI Text. Update adds the instantaneous rate
 * 1/unscaledDeltaTime each frame, and a coroutine runs every m_frequency seconds: it divides the
 * sum by the frame count, rounds the result into the static m_fps, displays it and resets both
 * accumulators.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Utilities/FPS")]
public class FPS : MonoBehaviourSingleton<FPS>
{
    public float m_frequency = 0.5f;

    public int m_decimal = 1;

    public static int m_fps;

    private float accum;

    private int frames;

    private Text m_text;

    private void Start()
    {
        m_text = GetComponent<Text>();
        if (m_text)
        {
            StartCoroutine(ProcessFPS());
        }
        else
        {
            Debug.LogError("Attach FPS script to an UI Text object");
        }

        Show(Config.instance.m_data.m_showFps);
    }

    private void Update()
    {
        // This averages per-frame rates, e.g. frames of 0.01s and 0.02s give (100+50)/2 = 75, not
        // 2/0.03 ≈ 67.
        accum += 1f / Time.unscaledDeltaTime;
        frames++;
    }

    public static void Show(bool visible)
    {
        // Also toggles the Image on the parent, so the object needs a parent that has an Image
        // component.
        FPS.instance.m_text.enabled = visible;
        FPS.instance.transform.parent.GetComponent<Image>().enabled = visible;
    }

    private IEnumerator ProcessFPS()
    {
        while (true)
        {
            float fps = (frames == 0) ? 0f : (accum / frames);
            m_fps = Mathf.RoundToInt(fps);
            m_text.text = m_fps.ToString();
            accum = 0f;
            frames = 0;
            yield return new WaitForSeconds(m_frequency);
        }
    }
}
