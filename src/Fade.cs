/*
 * Drives a full-screen black Image whose alpha is m_level, where 0 is clear and 1 is black.
 * FadeOut and FadeIn set a signed speed of 1/time per second of unscaled time, so fades keep
 * running when the time scale is zero. Update moves the level, clamps it at 0 or 1, then stops and
 * fires the stored callback once. SetFade jumps to a level and cancels any running fade without
 * calling the callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class Fade : MonoBehaviourSingleton<Fade>
{
    public delegate void FadeCallback();

    private float m_level;

    private float m_speed;

    private FadeCallback m_callback;

    private Image m_image;

    public bool IsFading()
    {
        // Any level above zero counts as fading, including a screen held fully black.
        return m_level != 0f;
    }

    public float GetFade()
    {
        return m_level;
    }

    public void SetFade(float level)
    {
        m_level = level;
        m_speed = 0f;
        Apply();
    }

    public void FadeIn(float time, FadeCallback callback = null)
    {
        // A time of 0 gives an infinite speed, so the next Update jumps straight to the end.
        m_speed = -1f / time;
        m_callback = callback;
        Apply();
    }

    public void FadeOut(float time, FadeCallback callback = null)
    {
        m_speed = 1f / time;
        m_callback = callback;
        Apply();
    }

    private void Update()
    {
        if (m_speed != 0f)
        {
            m_level += m_speed * Time.unscaledDeltaTime;
            // The callback fires only when the level crosses a bound; a fade-in that starts from
            // level 0 goes negative on the first Update and fires at once.
            if (m_level > 1f)
            {
                m_level = 1f;
                m_speed = 0f;
                if (m_callback != null)
                {
                    m_callback();
                }
            }
            else if (m_level < 0f)
            {
                m_level = 0f;
                m_speed = 0f;
                if (m_callback != null)
                {
                    m_callback();
                }
            }

            Apply();
        }
    }

    private void Apply()
    {
        if (m_image == null)
        {
            m_image = GetComponent<Image>();
        }

        if (m_level > 0f)
        {
            m_image.enabled = true;
            m_image.color = new Color(0f, 0f, 0f, m_level);
        }
        else
        {
            // At level zero the Image is disabled rather than drawn transparent.
            m_image.enabled = false;
        }
    }
}
