using UnityEngine;

public static class Utils
{
    /// <summary>
    /// The first descendant of that name at any depth, or null.
    /// </summary>
    public static Transform FindChild(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
            Transform found = FindChild(child, name);
            if (found)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Moves value toward target by speed units a second, never past it.
    /// </summary>
    public static void BlendValueToTarget(ref float value, float target, float speed)
    {
        value = Mathf.MoveTowards(value, target, speed * Time.deltaTime);
    }
}
