/*
 * Central access point for particle effects. m_fxProtos holds one pooled prototype per effect, and
 * FXID values index that array directly, so the array order must match the enum. OnInit must run
 * before any PlayFX so that each prototype's pool exists, and Reset destroys the instances
 * currently in the pools. Each PlayFX overload takes an object from the prototype's pool, then
 * parents and places it, and returns null when that pool is exhausted.
 */
using UnityEngine;

public class FXManager : MonoBehaviourSingleton<FXManager>
{
    [Tooltip("The list of FX protos")]
    public FXObjProto[] m_fxProtos;

    [System.NonSerialized]
    public Transform m_fxParent;

    public void OnInit()
    {
        foreach (FXObjProto proto in m_fxProtos)
        {
            proto.Init();
        }
    }

    public void Reset()
    {
        foreach (FXObjProto proto in m_fxProtos)
        {
            proto.Reset();
        }
    }

    public FXObjProto FindFXProto(string name)
    {
        foreach (FXObjProto proto in m_fxProtos)
        {
            // Matches by the prefab's name, not by FXID; returns null when no prefab has that
            // name.
            if (proto.m_prefabFX.name == name)
            {
                return proto;
            }
        }

        return null;
    }

    public FXObj PlayFX(FXID fxid, bool activate = true)
    {
        return m_fxProtos[(int)fxid].InstantiateFX(activate);
    }

    public FXObj PlayFX(FXID fxid, Transform parent, bool activate = true)
    {
        return m_fxProtos[(int)fxid].InstantiateFX(parent, Vector3.zero, Quaternion.identity, activate);
    }

    public FXObj PlayFX(FXID fxid, Transform parent, Vector3 pos, bool activate = true)
    {
        return m_fxProtos[(int)fxid].InstantiateFX(parent, pos, Quaternion.identity, activate);
    }

    public FXObj PlayFX(FXID fxid, Vector3 pos, bool activate = true)
    {
        return m_fxProtos[(int)fxid].InstantiateFX(m_fxParent, pos, Quaternion.identity, activate);
    }

    public FXObj PlayFX(FXID fxid, Vector3 pos, Vector3 dir, bool activate = true)
    {
        // Turns the effect's forward axis onto dir; position and rotation are local to m_fxParent.
        return m_fxProtos[(int)fxid].InstantiateFX(m_fxParent, pos, Quaternion.FromToRotation(Vector3.forward, dir), activate);
    }

    public void PlayFocus(Vector3 pos, Color color)
    {
        // Spawns slightly below pos, pointing up, and tints it only when the pool yielded an
        // object.
        FXObj fx = PlayFX(FXID.Focus, pos - Vector3.up * 0.3f, Vector3.up);
        if (fx)
        {
            fx.SetStartColor(color);
        }
    }
}
