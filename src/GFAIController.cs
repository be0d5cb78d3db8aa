using UnityEngine;

/// <summary>
/// Picks the next target on start, so Update always has a goal.
/// </summary>
[RequireComponent(typeof(GFCharacterBase))]
public class GFAIController : MonoBehaviour
{
    private GFCharacterBase m_character;
    private Transform m_player;
    private Vector3 m_target;

    private void Awake()
    {
        m_character = GetComponent<GFCharacterBase>(); // get local character
        m_player = GameObject.Find("SoldierPlayer") ? GameObject.Find("SoldierPlayer").transform : null; // get player

        OnReach(); // get target
    }

    private void Update()
    {
        // A zero m_target means follow the player rather than a wander point.
        Vector3 target = (m_target != Vector3.zero) ? m_target : m_player.position; // get target pos
        // Stops 2 m short of the player but goes right onto a wander point.
        float targetRadius = (m_target != Vector3.zero) ? 0.1f : 2f;

        Vector3 direction = target - transform.position; // get vector to target
        direction.y = 0f; // remove vertical component
        float distance = direction.magnitude; // get distance
        direction /= distance; // normalize

        if (distance < targetRadius) // target reached
        {
            OnReach();
            return;
        }

        // go to target
        float strafe = 0f;  // preferred strafe direction
        float dist2target = (distance > targetRadius) ? 1f : 0f; // distance to target, max 1
        bool crouch = false;
        bool run = false;

        bool navigationFar = distance > 4f;
        // Integer Range excludes the max, so about one chance in 99 per frame while more than 4 m
        // away.
        bool jump = navigationFar && Random.Range(1, 100) == 1;

        // Hand the move to the character, in the order Player.UpdateInPlay uses.
        m_character.ResetLocomotion();
        m_character.ComputeGroundInfo();
        m_character.ComputeMove(dist2target > 0f, direction, crouch, run);
        if (jump)
        {
            m_character.Jump();
        }
        m_character.ComputeFall();
        m_character.ComputeVelocity();
        m_character.ApplyAnimation();
    }

    private void OnReach()
    {
        // new target
        if (Random.Range(0, 10) == 0 && m_player)
        {
            m_target = Vector3.zero;
        }
        else
        {
            // Integer Range gives each offset as a whole number from -2 to 1.
            m_target = transform.position + new Vector3(Random.Range(-2, 2), 0f, Random.Range(-2, 2));
        }
    }
}
