/*
 * Rigidbody-driven locomotion for a character, built as a stance state machine. Each frame a
 * caller runs ResetLocomotion, ComputeGroundInfo, ComputeMove or ComputeClimb, optionally Jump,
 * then ComputeFall, ComputeVelocity and ApplyAnimation, in that order. m_velocity is rebuilt from
 * zero during the frame and only written to the rigidbody in ComputeVelocity, while
 * m_verticalVelocity carries jumps and falls across frames. Ground contact comes from the physics
 * callbacks: FixedUpdate clears the flag, OnTriggerStay sets it, and ComputeGrounded reads it with
 * a short grace delay.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class GFCharacterBase : MonoBehaviour
{
    /// <summary>
    /// Speed removed from m_pushVelocity per second, so a push of 10 m/s fades out in about 0.33 s.
    /// </summary>
    private const float PushFriction = 30f; // friction from push

    public enum Stance
    {
        Guard, Stand, Crouch,                       // can move + jump
        JumpStart, Jump, Fall, Land,                // jump
        Climb,                                      // climb, jump
        Drown,                                      // jump
        Falldown, Getup                             // can't move, can't jump
    }

    public enum StanceAction
    {
        None,
        Dance1,
        Dance2,
        Dance3,
        Dance4,
        Push,
        Pull
    }

    public Stance m_stance = Stance.Stand;
    public float m_turnSpeed = 360f;                // rotation speed
    public float m_walkSpeed = 0.35f;               // walk speed
    public float m_runSpeed = 3.5f;                 // run speed
    public float m_climbSpeed = 2f;                 // climb speed
    public float m_strafeSpeedFactor = 0.7f;        // side/back move speed factor
    public float m_speedDampTime = 0.1f;            // damp walk/sprint change
    public float m_groundedOffset = 0.1f;           // height where character is grounded
    /// <summary>
    /// At 60 fps (about 0.0167 s per frame), this 0.1 s delay keeps the character grounded for
    /// roughly six frames after contact is lost, which stops brief gaps from starting a fall.
    /// </summary>
    public float m_noGroundedDelay = 0.1f;          // delay before being grounded
    public float m_falldownDuration = 1.25f;        // falldown duration in seconds
    public float m_getupDuration = 1.6f;            // getup duration in seconds
    public float m_jumpSpeed = 5f;                  // jump vertical speed force
    public float m_jumpStartDuration = 0.2f;        // preparation before jump
    public float m_landDuration = 0.5f;             // landing animation duration
    public float m_gravity = 9.8f;

    /// <summary>
    /// These record what was requested even when CanMove refuses the move, so getup and landing can
    /// still choose Crouch or Stand from them.
    /// </summary>
    protected bool m_wantMove;                  // for crouch vs stand
    protected bool m_wantCrouch;                // for crouch vs stand
    protected bool m_wantRun;                   // for crouch vs stand
    protected bool m_move;
    protected Vector3 m_direction;              // want to move in this direction
    protected bool m_run;
    protected float m_climbMin;
    protected float m_climbMax;
    protected Transform m_climbStairs;
    protected int m_action;
    private bool m_isGrounded;
    private float m_noGroundedTime;
    private bool m_groundContact;
    private Vector3 m_groundNormal;
    public float m_groundDist;
    public float m_underwater; // indicates how underwater character is : 0.0 -> 1.0
    private float m_falldownTime;
    private float m_getupTime;
    private float m_jumpTime;
    protected float m_fallFromY;
    private float m_landTime;

    // Next are variables that need to communicate with other systems
    // Character controller (or custom motion controller) will read these variables, and
    // animation will use them.

    private Vector3 m_velocity;                     // character velocity
    public float m_verticalVelocity;                // vertical velocity (m/s)
    public Vector3 m_pushVelocity;

    // Components

    [NonSerialized]
    public Rigidbody m_rigidbody;

    [NonSerialized]
    public Animator m_animator;

    [NonSerialized]
    public Animation m_animation;

    /// <summary>
    /// Clears the locomotion state and caches components. Rotation is frozen so that collisions
    /// can't tip the body; ComputeMoveRotation turns it through the transform instead.
    /// </summary>
    protected virtual void OnInit()
    {
        ResetLocomotion();
        m_rigidbody = GetComponent<Rigidbody>();
        if (m_rigidbody)
        {
            m_rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        }
        m_animator = GetComponent<Animator>();
        m_animation = GetComponent<Animation>();
    }

    /// <summary>
    /// Puts the character straight into a stance and forces an animation refresh. When a state name
    /// is given, it also snaps the Animator to that state with no blend.
    /// </summary>
    public void ForceStance(Stance stance, string stateName = "")
    {
        ResetLocomotion();
        m_stance = stance;
        ApplyAnimation(true);
        if (stateName != string.Empty)
        {
            m_animator.CrossFade(stateName, 0f);
        }
    }

    public bool IsGrounded()
    {
        return m_isGrounded;
    }

    public bool IsMoving()
    {
        return m_move;
    }

    public bool IsStanding()
    {
        return m_stance == Stance.Stand;
    }

    public bool IsJumping()
    {
        return m_stance == Stance.JumpStart || m_stance == Stance.Jump;
    }

    public bool IsFalling()
    {
        return m_stance == Stance.Fall;
    }

    public bool IsFallingDownOrGettingUp()
    {
        return m_stance == Stance.Falldown || m_stance == Stance.Getup;
    }

    public bool IsCrouched()
    {
        return m_stance == Stance.Crouch;
    }

    public bool IsClimbing()
    {
        return m_stance == Stance.Climb;
    }

    /// <summary>
    /// True only while standing with a nonzero action code set by Action; ResetLocomotion clears
    /// the code every frame.
    /// </summary>
    public bool IsStandAction()
    {
        return m_stance == Stance.Stand && m_action != 0;
    }

    public Vector3 GetRealVelocity()
    {
        return m_rigidbody.velocity;
    }

    /// <summary>
    /// Zeroes this frame's requests and horizontal velocity. m_verticalVelocity and m_pushVelocity
    /// are left alone so that jumps, falls and pushes continue across frames.
    /// </summary>
    public void ResetLocomotion()
    {
        m_wantMove = false;
        m_wantCrouch = false;
        m_wantRun = false;
        m_move = false;
        m_run = false;
        m_action = 0;
        m_velocity = Vector3.zero;
    }

    public virtual void ApplyAnimation(bool forced = false)
    {
    }

    /// <summary>
    /// FixedUpdate runs before the physics step's trigger callbacks, so the contact flag is true
    /// only if OnTriggerStay fired during the latest step.
    /// </summary>
    private void FixedUpdate()
    {
        m_groundContact = false;
        m_groundNormal = Vector3.up;
    }

    /// <summary>
    /// Contact from any other solid collider counts as ground. The normal comes from a ray cast
    /// from 0.1 m above the feet.
    /// </summary>
    private void OnTriggerStay(Collider info)
    {
        // not own and not trigger
        if (info.gameObject == gameObject || info.isTrigger)
        {
            return;
        }

        m_groundContact = true;
        // If the ray misses, the normal stays zero instead of up.
        m_groundNormal = Vector3.zero;

        // raycast test
        RaycastHit hitInfo;
        float start = 0.1f;
        float max = 1f;
        if (Physics.Raycast(transform.position + Vector3.up * start, Vector3.down, out hitInfo, max))
        {
            m_groundNormal = hitInfo.normal;
        }
    }

    /// <summary>
    /// Updates the grounded flag and the distance to ground, which ComputeMove, Jump and
    /// ComputeFall read later in the same frame.
    /// </summary>
    public void ComputeGroundInfo()
    {
        ComputeGrounded();
        ComputeGroundDist();
    }

    private void ComputeGroundDist()
    {
        // raycast test
        RaycastHit hitInfo;
        float start = 0.1f;
        float max = 1f;
        if (Physics.Raycast(transform.position + Vector3.up * start, Vector3.down, out hitInfo, max))
        {
            // Measured from the feet, not from the ray's start 0.1 m up, e.g. a hit 0.6 m below the
            // feet gives 0.6. A miss counts as the 1 m maximum.
            m_groundDist = transform.position.y - hitInfo.point.y;
        }
        else
        {
            m_groundDist = max;
        }
    }

    /// <summary>
    /// Contact sets grounded at once. Losing contact clears it only after m_noGroundedDelay of
    /// accumulated frame time.
    /// </summary>
    private void ComputeGrounded()
    {
        bool groundContact = m_groundContact;
        if (groundContact)
        {
            m_isGrounded = true;
            m_noGroundedTime = 0f;
        }
        else
        {
            m_noGroundedTime += Time.deltaTime;
            if (m_noGroundedTime > m_noGroundedDelay)
            {
                m_isGrounded = false;
            }
        }

        // prevent sticky effect from collider by resetting velocity.y
        if (IsGrounded() && !IsJumping() && !IsFalling())
        {
            // Vertical velocity is dropped when the body isn't sinking faster than 0.01 m/s, or
            // when the ground is tilted more than about 18 degrees (normal y below 0.95), so the
            // character doesn't stick to or slide along the surface.
            if (m_rigidbody.velocity.y >= -0.01f || m_groundNormal.y < 0.95f)
            {
                m_verticalVelocity = 0f;
            }
        }
    }

    /// <summary>
    /// Sets the rigidbody target and the transform together, so the new position applies
    /// immediately in the same frame.
    /// </summary>
    private void ForcePosition(Vector3 pos)
    {
        m_rigidbody.MovePosition(pos);
        transform.position = pos;
    }

    public void ForceRotation(Vector3 forward)
    {
        transform.forward = forward;
    }

    /// <summary>
    /// Movement is allowed only in Stand or Crouch, and only while no push velocity remains.
    /// </summary>
    public bool CanMove()
    {
        return (IsStanding() || IsCrouched()) && m_pushVelocity == Vector3.zero;
    }

    /// <summary>
    /// Stores the requests, switches between Stand and Crouch from the crouch flag, and adds
    /// ground-aligned walk or run velocity to m_velocity when moving.
    /// </summary>
    public void ComputeMove(bool move, Vector3 direction, bool crouch, bool run)
    {
        m_wantMove = move;
        m_wantCrouch = crouch;
        m_wantRun = run;

        if (!CanMove())
        {
            return;
        }

        if (m_stance == Stance.Stand && crouch)
        {
            m_stance = Stance.Crouch;
        }
        else if (m_stance == Stance.Crouch && !crouch)
        {
            m_stance = Stance.Stand;
        }

        m_direction = direction;
        m_move = move;
        // Running is only possible while standing, so a crouched character always moves at walk
        // speed.
        m_run = run && m_stance == Stance.Stand;

        // apply movement
        if (IsMoving())
        {
            ComputeMoveRotation();
            float speed = (m_run) ? m_runSpeed : m_walkSpeed;

            Vector3 sideways = new Vector3(m_direction.z, 0f, -m_direction.x);

            // Projecting onto the ground plane makes the velocity follow slopes rather than
            // pushing into or lifting off them.
            Vector3 forwardVelocity = Vector3.ProjectOnPlane(m_direction, m_groundNormal).normalized;
            Debug.DrawLine(transform.position, transform.position + forwardVelocity, Color.blue);

            Vector3 sidewaysVelocity = Vector3.ProjectOnPlane(sideways, m_groundNormal).normalized;
            Vector3 velocity = forwardVelocity * speed;

            m_velocity += velocity;
        }
    }

    /// <summary>
    /// Turns the character toward m_direction at a capped rate. The rate is doubled in the air and
    /// raised further for large angles.
    /// </summary>
    public void ComputeMoveRotation()
    {
        // rotation
        Quaternion targetRotation = Quaternion.LookRotation(m_direction, Vector3.up);
        float angle = GFMath.AngleDif(targetRotation.eulerAngles.y, transform.eulerAngles.y);
        float turnSpeed = m_turnSpeed * (IsGrounded() ? 1f : 2f);

        // target angle can vary a lot between frames
        // reduce this variation by increasing turnSpeed proportionally to angle / 180
        // an angle close to zero needs a lot more smoothing than a higher angle
        float angleComponent = angle / 180f;
        // For example, with m_turnSpeed 360, grounded and an angle of 90: angleComponent is 0.5,
        // so turnSpeed is 360 + 360 × 0.25 = 450 deg/s, which gives 9 degrees at a 0.02 s frame.
        turnSpeed += m_turnSpeed * angleComponent * angleComponent;

        float frameAngle = turnSpeed * Time.deltaTime;
        // The step is capped at the remaining angle so the turn never overshoots. The sign is set
        // so that the Rotate call around Vector3.down changes yaw in the direction of angle.
        if (angle < 0f)
        {
            if (frameAngle > -angle)
            {
                frameAngle = -angle;
            }
        }
        else
        {
            if (frameAngle > angle)
            {
                frameAngle = angle;
            }
            frameAngle = -frameAngle;
        }
        transform.Rotate(Vector3.down * frameAngle);
    }

    private bool CanFalldown()
    {
        return IsGrounded() && m_stance == Stance.Stand;
    }

    public void Falldown()
    {
        if (CanFalldown())
        {
            StartFalldown();
        }
    }

    /// <summary>
    /// Advances the falldown and getup timers. Falldown leads into Getup, and Getup ends in Crouch
    /// or Stand depending on the crouch request.
    /// </summary>
    public void ComputeFalldown()
    {
        // falldown
        if (m_stance == Stance.Falldown)
        {
            m_falldownTime += Time.deltaTime;
            if (m_falldownTime >= m_falldownDuration)
            {
                StartGetup();
            }
        }
        // getup
        else if (m_stance == Stance.Getup)
        {
            m_getupTime += Time.deltaTime;
            if (m_getupTime >= m_getupDuration)
            {
                m_stance = m_wantCrouch ? Stance.Crouch : Stance.Stand;
            }
        }
    }

    private void StartFalldown()
    {
        m_stance = Stance.Falldown;
        m_falldownTime = 0f;
        m_pushVelocity = Vector3.zero;
    }

    private void StartGetup()
    {
        m_stance = Stance.Getup;
        m_getupTime = 0f;
    }

    /// <summary>
    /// Jumping needs ground plus Stand or Crouch; Climb, Drown and every airborne or recovery
    /// stance refuse it.
    /// </summary>
    public bool CanJump()
    {
        return IsGrounded() && (m_stance == Stance.Stand || m_stance == Stance.Crouch);
    }

    public void Jump()
    {
        if (CanJump())
        {
            StartJump(IsMoving());
        }
    }

    /// <summary>
    /// JumpStart becomes Jump once the preparation time passes. Landing is tested only after the
    /// upward speed is used up, so take-off frames that still touch the ground don't land at once.
    /// </summary>
    private void ComputeJump()
    {
        if (m_stance == Stance.JumpStart)
        {
            m_jumpTime += Time.deltaTime;
            if (m_jumpTime > m_jumpStartDuration)
            {
                m_stance = Stance.Jump;
            }
        }

        // start landing ?
        if (m_stance == Stance.Jump && m_verticalVelocity <= 0f)
        {
            if (IsGrounded())
            {
                StartLanding();
            }
        }
    }

    /// <summary>
    /// A moving jump skips the JumpStart preparation and goes straight to Jump; both give the full
    /// m_jumpSpeed upward.
    /// </summary>
    private void StartJump(bool move)
    {
        m_stance = move ? Stance.Jump : Stance.JumpStart;
        m_jumpTime = 0f;
        m_verticalVelocity = m_jumpSpeed;
    }

    private void StartFall()
    {
        m_fallFromY = transform.position.y;
        m_stance = Stance.Fall;
    }

    /// <summary>
    /// A short drop (under 1 m from m_fallFromY) or a held move goes straight back to Crouch or
    /// Stand. Otherwise the Land stance plays for m_landDuration.
    /// </summary>
    private void StartLanding()
    {
        m_verticalVelocity = 0f;
        float fallHeight = m_fallFromY - transform.position.y;
        if (m_wantMove || fallHeight < 1f)  // height dependent ?
        {
            m_stance = m_wantCrouch ? Stance.Crouch : Stance.Stand;
        }
        else
        {
            m_stance = Stance.Land;
        }
        m_landTime = 0f;
    }

    /// <summary>
    /// Runs the jump logic, then the fall logic. Leaving the ground with no upward speed and more
    /// than 0.4 m of air below starts a fall, which ends on regaining ground.
    /// </summary>
    public void ComputeFall()
    {
        ComputeJump();

        // start fall ?
        if (m_stance != Stance.Fall && !IsGrounded() && !IsClimbing() && m_verticalVelocity <= 0f && m_groundDist > 0.4f)
        {
            // The 0.4 m ground-distance test stops small steps and the grounded grace period from
            // counting as falls.
            StartFall();
        }

        // start landing ?
        if (m_stance == Stance.Fall && IsGrounded())
        {
            StartLanding();
        }

        // landing
        if (m_stance == Stance.Land)
        {
            m_landTime += Time.deltaTime;
            if (m_landTime >= m_landDuration)
            {
                m_stance = m_wantCrouch ? Stance.Crouch : Stance.Stand;
            }
        }
    }

    /// <summary>
    /// Stores the stairs data and starts or ends climbing from the climb flag. While climbing, it
    /// sets m_velocity directly from the input expressed in the stairs' axes.
    /// </summary>
    public void ComputeClimb(bool climb, Vector3 direction, Transform climbStairs = null, float climbMin = 0f, float climbMax = 0f)
    {
        m_climbMin = climbMin;
        m_climbMax = climbMax;
        m_climbStairs = climbStairs;
        m_direction = direction;

        // start climbing
        if (climb && !IsClimbing())
        {
            OnStartClimbing();
        }
        // stop climbing with extra jump (because move up = slide up, since normal is never up)
        else if (!climb && IsClimbing())
        {
            OnEndClimbing(false);
        }

        // climbing ?
        if (IsClimbing())
        {
            // convert direction in world to local stairs coordinate system
            Vector3 dir = Vector3.zero;
            // Input toward the stairs' forward becomes vertical climb, and input along their right
            // becomes sideways motion.
            dir.y = Vector3.Dot(m_direction, m_climbStairs.forward);
            dir.x = Vector3.Dot(m_direction, m_climbStairs.right);

            // animation
            if (dir != Vector3.zero)
            {
                m_run = true;
                m_move = true;
            }
            else
            {
                m_run = false;
                m_move = false;
            }

            // stop ?
            if (transform.position.y > m_climbMax)
            {
                OnEndClimbing(true);
            }
            else
            {
                // move along stairs depending on mode and parts of stairs
                Vector3 sub = transform.position - m_climbStairs.position;
                float subRight = Vector3.Dot(sub, m_climbStairs.right);
                // For example, with extents.x 1 and subRight 0.9: 0.9, then 0.1, then 0.3 after
                // scaling, so sideways speed is reduced. At subRight 0.5 the scaled value is 1.5,
                // which is capped to 1 (full speed).
                float normalizedSub = Mathf.Abs(subRight) / m_climbStairs.GetComponent<BoxCollider>().bounds.extents.x;   // 0=stairs center, 1=stairs left/right
                normalizedSub = 1f - normalizedSub; // 1=stairs center, 0=stairs left/right
                normalizedSub = Mathf.Min(normalizedSub * 3f, 1f); // scale

                // away from stairs center while stairs direction was chose = move backward.
                if (subRight * dir.x < 0f)
                {
                    // When the side input points back toward the stairs' center, full sideways
                    // speed is kept.
                    normalizedSub = 1f;
                }

                // Near the edges, sideways motion drops toward a quarter of the input. For
                // example, dir.x 1 with a factor of 0.3 gives 0.25 + 0.75 × 0.3 = 0.475.
                float alignRight = Mathf.Lerp(dir.x / 4f, dir.x, normalizedSub);
                m_velocity = (Vector3.up * dir.y + m_climbStairs.right * alignRight) * m_climbSpeed;
            }
        }
    }

    /// <summary>
    /// Faces the character along the stairs and slides it along that axis until it is one capsule
    /// radius in front of the stairs' pivot. For example, starting 1.5 m in front with radius 0.3,
    /// it moves 1.2 m.
    /// </summary>
    private void OnStartClimbing()
    {
        m_stance = Stance.Climb;

        ForceRotation(m_climbStairs.forward);
        float radius = GetComponent<CapsuleCollider>().radius;
        float subForward = Vector3.Dot(transform.position - m_climbStairs.position, -m_climbStairs.forward);
        Vector3 pos = transform.position + m_climbStairs.forward * (subForward - radius);
        ForcePosition(pos);
    }

    /// <summary>
    /// Reaching the top hops the character forward and upward at run speed; a plain release keeps
    /// the current velocity.
    /// </summary>
    private void OnEndClimbing(bool endJump)
    {
        m_stance = Stance.Stand;

        if (endJump)
        {
            m_velocity = transform.forward * m_runSpeed;
            m_verticalVelocity = m_runSpeed;
        }
    }

    public void Action(int action)
    {
        m_action = action;
    }

    public void Drown()
    {
        m_stance = Stance.Drown;
    }

    /// <summary>
    /// Applies gravity and the decaying push, then hands the total to the rigidbody. While
    /// climbing, neither is applied, so the climb velocity is used as set.
    /// </summary>
    public void ComputeVelocity()
    {
        // gravity
        if (!IsClimbing())
        {
            // For example, a jump at 5 m/s slows by 9.8 m/s² and reaches zero after about 0.51 s,
            // after which ComputeJump can land it.
            m_verticalVelocity -= m_gravity * Time.deltaTime;
            m_velocity.y += m_verticalVelocity;

            // apply push (slow down with friction)
            float m = m_pushVelocity.magnitude;
            if (m != 0f)    // else normalize will lead to NaN
            {
                // For example, a push of 10 m/s with a 0.02 s frame shrinks to 9.4 m/s, keeping
                // its direction, and is clamped at zero.
                float frictionTime = m - PushFriction * Time.deltaTime;
                if (frictionTime < 0f)
                {
                    frictionTime = 0f;
                }

                m_pushVelocity /= m; // normalize
                m_pushVelocity *= frictionTime; // but keep proportion
                m_velocity += m_pushVelocity;
            }
        }

        // This replaces the rigidbody's velocity completely each frame.
        m_rigidbody.velocity = m_velocity;
    }

    /// <summary>
    /// Rounds x and z to the nearest multiple of 2 and y to a whole number. For example, (3.1, 0.6,
    /// -2.9) becomes (4, 1, -2).
    /// </summary>
    private Vector3 SnapPos(Vector3 pos)
    {
        Vector3 snapped;
        snapped.x = Mathf.Round(pos.x / 2f) * 2f;
        snapped.y = Mathf.Round(pos.y);
        snapped.z = Mathf.Round(pos.z / 2f) * 2f;
        return snapped;
    }

    private void OnGUI()
    {
    }
}
