using UnityEngine;

/// <summary>
/// Base of the managers: instance is the scene's component of type T, looked up on first use, so
/// it can be used before that component's Awake has run. It is null when the scene holds none.
/// </summary>
public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T m_instance;

    public static T instance
    {
        get
        {
            // A destroyed instance compares equal to null, so a newly loaded one is looked up.
            if (!m_instance)
            {
                m_instance = FindObjectOfType<T>(true);
            }
            return m_instance;
        }
    }
}
