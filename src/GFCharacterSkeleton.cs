/*
 * Character that uses the legacy Animation component: Awake runs the base setup, and animation
 * cross-fades to "Walk" while moving, otherwise to "Idle1".
 */
using UnityEngine;

public class GFCharacterSkeleton : GFCharacterBase
{
    private void Awake()
    {
        OnInit();
    }

    protected override void OnInit()
    {
        base.OnInit();
    }

    public override void ApplyAnimation(bool forced = false)
    {
        if (m_move)
        {
            m_animation.CrossFade("Walk");
        }
        else
        {
            m_animation.CrossFade("Idle1");
        }
    }
}
