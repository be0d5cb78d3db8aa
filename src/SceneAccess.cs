using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Finds objects by name in the loaded scenes, active or not, and keeps what it found.
/// </summary>
public class SceneAccess
{
    private Dictionary<string, GameObject> m_objects = new Dictionary<string, GameObject>();

    /// <summary>
    /// A miss is not kept, so an object loaded later is found then.
    /// </summary>
    public GameObject Find(string name)
    {
        GameObject go;
        if (m_objects.TryGetValue(name, out go) && go)
        {
            return go;
        }

        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            if (!scene.isLoaded)
            {
                continue;
            }
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                Transform found = root.name == name ? root.transform : Utils.FindChild(root.transform, name);
                if (found)
                {
                    m_objects[name] = found.gameObject;
                    return found.gameObject;
                }
            }
        }
        return null;
    }

    public GameObject FindActive(string name)
    {
        return GameObject.Find(name);
    }

    public void Clear()
    {
        m_objects.Clear();
    }

    /// <summary>
    /// The name of a loaded scene other than Main, or an empty string.
    /// </summary>
    public string FindLoadedLevelScene()
    {
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            if (scene.isLoaded && scene.name != "Main")
            {
                return scene.name;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// The inverse of Progression.GetLevelName: "Level1" is level 0.
    /// </summary>
    public int GetSceneIndexFromName(string name)
    {
        return int.Parse(name.Substring("Level".Length)) - 1;
    }
}
