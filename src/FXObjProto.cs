/*
 * Pool of deactivated clones for one effect prefab. Init must run first: it creates the list and
 * pre-builds m_poolSizeMin clones. InstantiateFX pops the most recently returned clone, or makes a
 * new one while fewer than m_poolSizeMax exist, and returns null otherwise. DestroyFX deactivates
 * a clone and pushes it back, and idle clones are parented under the FXManager object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FXObjProto
{
    public FXObj m_prefabFX;

    public int m_poolSizeMin = 1;

    public int m_poolSizeMax = 1;

    private int m_poolSize;

    private List<FXObj> m_pool;

    public void Init()
    {
        m_pool = new List<FXObj>();
        CacheFX(m_poolSizeMin);
    }

    public void Reset()
    {
        while (m_pool.Count > 0)
        {
            // Reset destroys only the clones currently in the pool; ones out in the scene stay
            // counted in m_poolSize.
            FXObj fx = RetreiveFX();
            fx.DestroyNow();
            m_poolSize--;
        }
    }

    private void CacheFX(int count)
    {
        // m_poolSize counts every object created and not destroyed, including ones out of the pool.
        while (0 < count--)
        {
            m_poolSize++;
            GameObject gameObject = UnityEngine.Object.Instantiate(m_prefabFX.gameObject);
            gameObject.SetActive(false);
            // Clones are numbered by the running count, e.g. the third clone of a prefab named
            // Spark becomes "Spark 3".
            gameObject.name = $"{m_prefabFX.gameObject.name} {m_poolSize}";
            FXObj component = gameObject.GetComponent<FXObj>();
            component.m_protoFX = this;
            component.OnCreate();
            component.transform.parent = FXManager.instance.transform;
            m_pool.Add(component);
        }
    }

    private FXObj RetreiveFX()
    {
        if (m_pool.Count == 0)
        {
            // With min 1 and max 3, a fourth request while three clones are out returns null
            // instead of growing the pool.
            if (m_poolSize >= m_poolSizeMax)
            {
                return null;
            }

            CacheFX(1);
        }

        // Taking from the end avoids shifting the list and makes the pool last-in first-out.
        int index = m_pool.Count - 1;
        FXObj result = m_pool[index];
        m_pool.RemoveAt(index);
        return result;
    }

    public FXObj InstantiateFX(bool activate)
    {
        FXObj fx = RetreiveFX();
        if (fx)
        {
            fx.transform.parent = FXManager.instance.m_fxParent;
            if (activate)
            {
                fx.Activate();
            }
        }

        return fx;
    }

    public FXObj InstantiateFX(Transform parent, Vector3 pos, Quaternion rot, bool activate)
    {
        FXObj fx = RetreiveFX();
        if (fx)
        {
            fx.transform.parent = parent;
            fx.transform.localPosition = pos;
            fx.transform.localRotation = rot;
            if (activate)
            {
                fx.Activate();
            }
        }

        return fx;
    }

    public void DestroyFX(FXObj fx)
    {
        fx.gameObject.SetActive(false);
        fx.transform.parent = FXManager.instance.transform;
        m_pool.Add(fx);
    }
}
