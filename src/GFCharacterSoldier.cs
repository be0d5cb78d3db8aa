/*
 * Drives a soldier character's Animator from the locomotion state kept by the base character
 * class. OnInit hashes the parameter names once. ApplyAnimation then copies move, speed,
 * underwater, action and stance into the Animator, damping the float values unless forced.
 */
using UnityEngine;

public class GFCharacterSoldier : GFCharacterBase
{
    private int m_animParamStance;
    private int m_animParamMove;
    private int m_animParamSpeed;
    private int m_animParamH;
    private int m_animParamV;
    private int m_animUnderwater;
    private int m_animParamAction;

    private void Awake()
    {
        OnInit();
    }

    protected override void OnInit()
    {
        base.OnInit();

        // Hashing once means ApplyAnimation does not look up strings on every frame.
        m_animParamStance = Animator.StringToHash("Stance");
        m_animParamMove = Animator.StringToHash("Move");
        m_animParamSpeed = Animator.StringToHash("Speed");
        m_animParamH = Animator.StringToHash("H");
        m_animParamV = Animator.StringToHash("V");
        m_animUnderwater = Animator.StringToHash("Underwater");
        m_animParamAction = Animator.StringToHash("Action");
    }

    public override void ApplyAnimation(bool forced = false)
    {
        m_animator.SetBool(m_animParamMove, m_move);

        if (m_move)
        {
            // Speed is either 1 when running or 0 otherwise; the Animator's damping over
            // m_speedDampTime smooths the change between them.
            float speed = m_run ? 1.0f : 0.0f;
            // A forced call skips damping so the value takes effect immediately.
            if (forced)
            {
                m_animator.SetFloat(m_animParamSpeed, speed);
            }
            else
            {
                m_animator.SetFloat(m_animParamSpeed, speed, m_speedDampTime, Time.deltaTime);
            }
        }
        else
        {
            m_animator.SetFloat(m_animParamSpeed, 0.0f);
        }

        if (forced)
        {
            m_animator.SetFloat(m_animUnderwater, m_underwater);
        }
        else
        {
            // The underwater value eases towards its target with a one-second damp time.
            m_animator.SetFloat(m_animUnderwater, m_underwater, 1.0f, Time.deltaTime);
        }

        m_animator.SetInteger(m_animParamAction, m_action);

        Stance stance = m_stance;
        // While the character is being pushed and no action is running, the Fall stance replaces
        // the real one.
        if (m_pushVelocity != Vector3.zero && m_action == 0)
        {
            stance = Stance.Fall;
        }

        m_animator.SetInteger(m_animParamStance, (int)stance);
    }
}
