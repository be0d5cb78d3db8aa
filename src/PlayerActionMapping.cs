/*
 * Serializable input mapping: device kind, usage number and input axis names.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerActionMapping
{
    public string m_name;
    public InputDevice m_device = InputDevice.Joystick;
    public int m_deviceUsage = 3;
    public string[] m_keys;
}
