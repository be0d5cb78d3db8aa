using UnityEngine;

/// <summary>
/// The ark the players bring planks to; its model grows with the work done.
/// </summary>
public class Ark : MonoBehaviour
{
    public Transform m_model;

    public void OnStart()
    {
        ShowProgress();
    }

    public void OnAddWork()
    {
        Game.instance.m_progression.m_arkWork++;
        ShowProgress();
    }

    private void ShowProgress()
    {
        float progress = (float)Game.instance.m_progression.m_arkWork / PageGame.instance.m_levelConfig.m_arkWorkScore;
        m_model.localScale = new Vector3(1.0f, progress, 1.0f);
    }
}
