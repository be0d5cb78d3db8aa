/*
 * Serializable inspector entry that links a label and a MenuAction to a NavigatorCommand with a
 * string parameter and a UnityEvent, plus an enable switch.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class NavigatorAction
{
    public string m_text;

    public MenuAction m_menuAction;

    public NavigatorCommand m_command;

    public string m_param;

    public UnityEvent m_event;

    public bool m_enabled = true;
}
