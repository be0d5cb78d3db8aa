using UnityEngine;

/// <summary>
/// Bobs its object around a rest point like a float on the swell, while enabled.
/// </summary>
public class WaterFloater : MonoBehaviour
{
    public float m_height = 0.1f;
    public float m_tilt = 1.0f;
    public float m_period = 3.0f;

    private Vector3 m_restPosition;
    private Quaternion m_restRotation;
    private float m_time;

    /// <summary>
    /// Takes the current position as the rest point.
    /// </summary>
    public void Initialize()
    {
        m_restPosition = transform.position;
        m_restRotation = transform.rotation;
        m_time = 0.0f;
    }

    // Late, so it moves the camera after the camera manager has set its pose.
    private void LateUpdate()
    {
        m_time += Time.deltaTime;
        float phase = m_time * 2.0f * Mathf.PI / m_period;
        transform.position = m_restPosition + Vector3.up * (Mathf.Sin(phase) * m_height);
        transform.rotation = m_restRotation * Quaternion.Euler(Mathf.Sin(phase * 0.5f) * m_tilt, 0.0f, Mathf.Cos(phase * 0.7f) * m_tilt);
    }
}
