/*
 * Wraps a ParticleSystem as an effect instance that either lives in a prototype's pool or stands
 * alone. When auto-destroy is on, Update gets rid of the object once its particles are no longer
 * alive. Pooled instances go back to FXObjProto.DestroyFX to be deactivated and reused, while
 * standalone ones are destroyed. The virtual methods let subclasses replace the particle-system
 * behaviour.
 */
using UnityEngine;

public class FXObj : MonoBehaviour
{
    public bool m_autoDestroy = true;

    [System.NonSerialized]
    public FXObjProto m_protoFX;

    protected ParticleSystem m_ps;

    public virtual void OnCreate()
    {
        m_ps = GetComponent<ParticleSystem>();
    }

    private void Awake()
    {
        // Objects with no prototype set up their particle system here; the pool calls OnCreate
        // itself after it sets m_protoFX.
        if (m_protoFX == null)
        {
            OnCreate();
        }
    }

    public virtual bool IsPlaying()
    {
        return m_ps.isPlaying;
    }

    public virtual bool IsAlive()
    {
        return m_ps.IsAlive();
    }

    public virtual void Activate()
    {
        gameObject.SetActive(true);
    }

    public virtual void Play()
    {
        m_ps.Play();
    }

    public virtual void Stop()
    {
        m_ps.Stop();
    }

    public virtual void Clear()
    {
        m_ps.Clear();
    }

    public virtual void SetStartRotation(float angle)
    {
        // Particle start rotation is in radians, so the degree argument is converted.
        m_ps.startRotation = angle * Mathf.Deg2Rad;
    }

    public virtual void SetStartSize(float size)
    {
        m_ps.startSize = size;
    }

    public virtual void SetStartColor(Color color)
    {
        m_ps.startColor = color;
    }

    public virtual void SetStartAlpha(float alpha)
    {
        Color startColor = m_ps.startColor;
        startColor.a = alpha;
        m_ps.startColor = startColor;
    }

    private void Update()
    {
        if (m_autoDestroy && !IsAlive())
        {
            DestroyFX();
        }
    }

    public void Detach()
    {
        transform.parent = null;
    }

    public void DestroyFX()
    {
        Detach();
        if (m_protoFX != null)
        {
            m_protoFX.DestroyFX(this);
        }
        else
        {
            Object.Destroy(gameObject);
        }
    }

    /// <summary>
    /// Destroys outright and bypasses the pool; FXObjProto.Reset uses this and adjusts its own
    /// count.
    /// </summary>
    public void DestroyNow()
    {
        Object.Destroy(gameObject);
    }
}
