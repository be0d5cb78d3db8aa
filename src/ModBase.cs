/*
 * Base for optional modules run by ModManager: m_running decides whether OnUpdate gets called, and
 * overrides of OnInit, OnStart or OnStop that skip the base call leave that flag unchanged.
 */
using System;
using UnityEngine;

public class ModBase : MonoBehaviour
{
    [NonSerialized]
    public bool m_running;

    public virtual void OnInit()
    {
        m_running = false;
    }

    public bool IsRunning()
    {
        return m_running;
    }

    public virtual void OnStart()
    {
        m_running = true;
    }

    public virtual void OnStop()
    {
        m_running = false;
    }

    public virtual void OnUpdate()
    {
    }
}
