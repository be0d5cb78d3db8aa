/*
 * Drives one player's character each frame: `OnCreatePlayer` must run first to bind the input
 * channel, profile, character and collider. In play, `UpdateInPlay` runs a fixed chain: respawn
 * countdown, water update, then input, pick/drop, move, fall, climb, push, pull and dance. Only
 * after that chain does `GFCharacterBase` turn the result into velocity and animation. Trigger
 * contacts fill the near-stairs, near-item and near-ark fields, and `FixedUpdate` clears them
 * before each physics step. Push and pull write timers on both players, and those timers gate
 * `IsInteractive` and decide the follow-up moves between the two players.
 */
using UnityEngine;

[RequireComponent (typeof(GFCharacterBase))]
public class Player : MonoBehaviour
{
    /// <summary>
    /// Indexes the input channel, the player profile and the per-player control config, so it must
    /// be a valid player index.
    /// </summary>
    public int m_id;
    public PlayerProfile m_profile;
    /// <summary>
    /// Set by drowning; `UpdateInPlay` counts it down and flags the profile for respawn once it
    /// drops below zero.
    /// </summary>
    public float m_mustRespawnTimer;
    public bool m_moveEnabled = true;
    public GFCharacterBase m_character;
    public Transform m_cameraTransform;
    public GameObject m_nearStairs;
    public GameObject m_onStairs;
    public Item m_nearItem;
    public Item m_carryItem;
    public Ark m_nearArk;
    /// <summary>
    /// In menus this is passed to `ComputeMove` as the moving flag while `UpdateLocomotion` zeroes
    /// the velocity, so the run animation plays without travel.
    /// </summary>
    public bool m_runInPlace;
    private Vector3 m_moveDir;
    private float m_moveH;
    private float m_moveV;
    /// <summary>
    /// Previous frame's adjusted input, reused by the cross move style when neither axis clearly
    /// dominates.
    /// </summary>
    private float m_oldMoveH;
    private float m_oldMoveV;
    /// <summary>
    /// A 0.2 s lock after a pick or drop; while above zero it blocks `IsInteractive` and keeps the
    /// feet static.
    /// </summary>
    private float m_pickupTimer;
    private const float PushForce = 10.0f;
    private const float PushKnockdownForce = 6.5f;
    private const float PushDuration = 0.4f;
    private float m_pushTimer;
    /// <summary>
    /// Facing held during both push and pull animations, kept each frame by `ForceRotation`.
    /// </summary>
    private Vector3 m_pushLookAt;
    private const float PushedDuration = 0.4f;
    /// <summary>
    /// Set on the victim; a second push landing while it is still above zero may become a
    /// knockdown.
    /// </summary>
    private float m_pushedTimer;
    private const float PullForce = 8.0f;
    private const float PullDuration = 0.2f;
    private const float PullAfterDuration = 0.3f;
    private float m_pullTimer;
    /// <summary>
    /// Window opened when a pull ends. Within it, pushing the same victim pulls them back with a
    /// takedown, and a push from that victim knocks the puller down without needing to face them.
    /// </summary>
    private float m_pullAfterTimer;
    private int m_pullCounter;
    private int m_pullVictimId;
    private const float PulledDuration = 0.2f;
    private float m_pulledTimer;
    private PlayerBehaviorWater m_behaviorWater = new PlayerBehaviorWater();
    /// <summary>
    /// Above zero after an in-air spawn; blocks all interaction until it runs out.
    /// </summary>
    public float m_nonInteractiveTimer;
    public const float ColliderRadius = 0.3f;
    private PhysicMaterial m_physicMaterial;
    [System.NonSerialized]
    public CapsuleCollider m_collider;

    private PlayerInputChannel m_inputChannel;

    public void OnCreatePlayer(int id)
    {
        m_id = id;
        m_inputChannel = InputPlayers.instance.m_channels[m_id];
        m_profile = Game.instance.GetPlayerProfile(id);

        // Camera fallback order: a preset transform, then the camera of this object's
        // `GFCharacterCamera`, then `Camera.main`.
        if (!m_cameraTransform)
        {
            GFCharacterCamera characterCamera = GetComponent<GFCharacterCamera>();
            if (characterCamera && characterCamera.m_camera)
                m_cameraTransform = characterCamera.m_camera.transform;
        }
        if (!m_cameraTransform)
            m_cameraTransform = Camera.main.transform;

        m_character = GetComponent<GFCharacterBase>();
        m_collider = GetComponent<CapsuleCollider>();

        // The water behavior keeps this player reference for all its later updates, so it must be
        // bound before any update runs.
        m_behaviorWater.OnCreatePlayer(this);
    }

    public void OnDestroyPlayer()
    {
        m_behaviorWater.OnDestroyPlayer();
    }

    public bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void SetTransform(Transform t, Vector3 ofs)
    {
        transform.position = t.position + ofs;
        transform.rotation = t.rotation;
    }

    public void ForceIdle()
    {
        m_character.ForceStance(GFCharacterBase.Stance.Stand, "Stand_Idle");
        SetCollider();
    }	

    public void PrepareForMenu()
    {
        m_moveEnabled = false;
        m_runInPlace = false;
        // Menu mode stops the soldier component, makes the body kinematic and disables both
        // colliders, so physics does not move the player.
        GetComponent<GFCharacterSoldier>().enabled = false;
        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<CapsuleCollider>().enabled = false;
        GetComponent<SphereCollider>().enabled = false;
        ForceIdle();
    }

    public void PrepareForPlay()
    {
        m_moveEnabled = true;
        m_runInPlace = false;
    }

    public void OnSpawnPlayer(Transform spawnPoint, bool play, bool inAir = false)
    {
        // Set spawn
        if (play)
            PrepareForPlay();
        else
            PrepareForMenu();
        // An in-air spawn starts 3 units above the spawn point and is non-interactive for 1 s.
        Vector3 ofs = inAir ? Vector3.up * 3.0f : Vector3.zero;
        if (spawnPoint)
            SetTransform(spawnPoint, ofs);

        m_nonInteractiveTimer = inAir ? 1.0f : 0.0f;
        // Clearing the input, which the next frame keeps as its previous input, keeps the cross
        // move style from reusing a direction held before the spawn.
        m_moveH = 0.0f;
        m_moveV = 0.0f;
        ForceIdle();
	}

    public void OnDespawnPlayer()
    {
        DropCarryItem();
    }

    public bool IsInteractive()
    {
        // Any one of death, the spawn lock, pick/drop, pushing, pulling or being pulled blocks
        // input. Being pushed does not.
        return !IsDead() && (m_nonInteractiveTimer <= 0.0f) && !IsPickOrDrop() && !IsPushing() && !IsPulling() && !IsPulled();
    }

    public bool IsDead()
    {
        return m_behaviorWater.m_isDrown;
    }

    /// <summary>
    /// Alive, the capsule stands on the Y axis, 1.8 tall. Once drowned it becomes a short capsule
    /// on the Z axis, centred forward and low.
    /// </summary>
    private void SetCollider()
    {
        if (!IsDead())
        {
            m_collider.center = new Vector3(0.0f, 0.9f, 0.0f);
            m_collider.radius = ColliderRadius;
            m_collider.height = 1.8f;
            m_collider.direction = 1;
        }
        else
        {
            m_collider.center = new Vector3(0.0f, 0.3f, 0.3f);
            m_collider.radius = 0.4f;
            m_collider.height = 0.3f;
            m_collider.direction = 2;
        }
    }

    /// <summary>
    /// Fires for each overlapping trigger during the physics step; when several items overlap, the
    /// last one reported wins.
    /// </summary>
    void OnTriggerStay(Collider info)
    {
        switch (info.gameObject.tag)
        {
            case "Stairs":
                m_nearStairs = info.gameObject;
                break;
            case "Item":
                m_nearItem = info.gameObject.GetComponent<Item>();
                break;
            case "Ark":
                m_nearArk = info.gameObject.GetComponent<Ark>();
                break;
        }
    }

    public bool MustRespawn()
    {
        return m_mustRespawnTimer > 0.0f;
    }

    void FixedUpdate()
    {
        // Cleared before the physics step so that only triggers still overlapped in that step are
        // set again by `OnTriggerStay`.
        m_nearStairs = null;
        m_nearItem = null;
        m_nearArk = null;
    }

    public void PreUpdate()
    {
    }

    public void PostUpdate()
    {
        m_character.ApplyAnimation(false);
    }

    public void UpdateInMenu()
    {
        m_character.m_gravity = 0.0f;
        m_character.ResetLocomotion();
        m_character.ComputeGroundInfo();
        // In menus the character moves along its current forward only when running in place, and
        // gravity is zero so it never falls.
        m_character.ComputeMove(m_runInPlace, transform.forward, false, true);
        m_character.ComputeFall();
        UpdateLocomotion();
        m_character.ApplyAnimation(false);
    }

    public void UpdateInPlay()
    {
        // Decrements while positive. On the frame it drops below zero, it raises the profile's
        // respawn flag and skips the rest of that update; at 5 s with a 0.02 s step that takes
        // about 250 frames.
        if (MustRespawn())
        {
            m_mustRespawnTimer -= Time.deltaTime;
            if (m_mustRespawnTimer < 0.0f)
            {
                m_mustRespawnTimer = 0.0f;
                m_profile.m_respawn = true;
                return;
            }
        }

        if (m_nonInteractiveTimer > 0.0f)
            m_nonInteractiveTimer -= Time.deltaTime;

        // Runs first so a drowning this frame already makes `IsDead` true for the steps below.
        m_behaviorWater.OnUpdate();

        m_character.m_gravity = 9.8f;
        m_character.ResetLocomotion();
        m_character.ComputeGroundInfo();

        // Order matters. Input fills `m_moveDir` for move and climb. Pick/drop runs before push on
        // the same button and sets the pickup lock, which makes `CanPush` fail that frame, so one
        // press never both picks up and pushes. A push likewise makes `CanPull` fail.
        ComputeInput();
        ComputePickAndDrop();
        ComputeMove();
        m_character.ComputeFall();
        m_character.ComputeFalldown();
        ComputeClimb();
        ComputePush();
        ComputePull();
        ComputeDance();
        m_character.ComputeVelocity();

        if (IsInteractive())
            UpdateDebugCommands();

        // A drowned body gets the water behavior's floating motion instead of normal locomotion.
        if (!IsDead())
            UpdateLocomotion();
        else
            m_behaviorWater.UpdateLocomotion();

        m_behaviorWater.UpdateFX();
	}

    /// <summary>
    /// Input is read only while interactive; otherwise direction and axes stay zero, which stops
    /// movement.
    /// </summary>
    void ComputeInput()
    {
        // Input
        m_oldMoveH = m_moveH;
        m_oldMoveV = m_moveV;

        m_moveH = 0.0f;
        m_moveV = 0.0f;
        m_moveDir = Vector3.zero;

        if (IsInteractive())
        {
            m_moveH = m_inputChannel.m_actions[(int)PlayerInput.MoveH].m_analog;
            m_moveV = m_inputChannel.m_actions[(int)PlayerInput.MoveV].m_analog;
            AdjustByMoveStyle(ref m_moveDir, ref m_moveH, ref m_moveV);

            // Perpendicular to the move direction in the XZ plane: forward (0,0,1) gives (1,0,0).
            // For example, H=1 and V=0 yields a final direction of (1,0,0).
            Vector3 moveSide = new Vector3(m_moveDir.z, 0.0f, -m_moveDir.x);
            if (m_moveV != 0.0f || m_moveH != 0.0f)
                m_moveDir = (m_moveDir.normalized * m_moveV + moveSide.normalized * m_moveH).normalized;
        }
    }

    void ComputeMove()
    {
        bool moving = ((m_moveH != 0.0f) || (m_moveV != 0.0f));
        // Feet stay planted during the pick/drop lock.
        bool staticFeet = IsPickOrDrop();
        m_character.ComputeMove(moving, m_moveDir, staticFeet, true);
    }

    void ComputeClimb()
    {
        // Climbing needs stairs in range and BottomLeft held each frame.
        bool climb = (m_nearStairs != null && m_inputChannel.m_actions[(int)PlayerInput.BottomLeft].m_status);
        Transform climbParent = null;
        float climbMinHeight = 0.0f;
        float climbMaxHeight = 0.0f;
        if (climb)
        {
            Vector3 stairsPos = m_nearStairs.transform.position;
            // The climb range is the stairs centre plus or minus half its Y scale: centre y=2 with
            // scale 4 gives 0 to 4.
            climbMinHeight = stairsPos.y - m_nearStairs.transform.localScale.y / 2.0f;
            climbMaxHeight = stairsPos.y + m_nearStairs.transform.localScale.y / 2.0f;
            climbParent = m_nearStairs.transform;
        }

        m_character.ComputeClimb(climb, m_moveDir, climbParent, climbMinHeight, climbMaxHeight);
    }

    bool IsPickOrDrop()
    {
        return m_pickupTimer > 0.0f;
    }

    bool CanPickAndDrop()
    {
        return IsInteractive() && m_character.IsStanding() && m_character.IsGrounded();
    }

    void ComputePickAndDrop()
    {
        // While the lock runs, no new pick or drop is considered.
        if (m_pickupTimer > 0.0f)
        {
            m_pickupTimer -= Time.deltaTime;
            return;
        }

        if (CanPickAndDrop() && (m_inputChannel.m_actions[(int)PlayerInput.BottomRight].JustPressed()))
        {
            // Pick up only when an item is near and nothing is carried; the lock starts even if
            // `OnPickup` refuses. A drop happens only when no item is near, so with both an item
            // near and one carried, the press does nothing here.
            if (m_nearItem && m_carryItem == null)
            {
                bool pickItem = m_nearItem.OnPickup(this);
                if (pickItem)
                    m_carryItem = m_nearItem;
                m_pickupTimer = 0.2f;
            }
            else if (m_nearItem == null && m_carryItem)
            {
                m_carryItem.OnDrop(this);
                // `AddArkWork` consumes `m_carryItem`, so it must run before the field is cleared.
                if (m_nearArk)
                    AddArkWork();
                m_carryItem = null;
                m_pickupTimer = 0.2f;
            }
        }
    }

    bool CanPush()
    {
        return IsInteractive() && m_character.IsStanding() && m_character.IsGrounded();
    }

    bool IsPushing()
    {
        return m_pushTimer > 0.0f;
    }

    bool IsPushed()
    {
        return m_pushedTimer > 0.0f;
    }

    void ComputePush()
    {
        if (IsPushed())
            m_pushedTimer -= Time.deltaTime;

        if (IsPushing())
        {
            m_pushTimer -= Time.deltaTime;
            m_character.ForceRotation(m_pushLookAt);
            m_character.Action((int)GFCharacterBase.StanceAction.Push);
        }
        else if (CanPush() && (m_inputChannel.m_actions[(int)PlayerInput.BottomRight].JustPressed()))
        {
            // Every other active player in range is handled on a single press, so one push can hit
            // several players.
            for (int p = 0; p < Game.PlayersCount; ++p)
                if (p != m_id && Game.instance.IsPlayerActive(p))
                {
                    Player targetPlayer = Game.instance.GetPlayer(p);
                    Vector3 dir;
                    float dist;
                    // If the target has just pulled this player, this push is a knockdown and
                    // needs no facing check.
                    bool knockdown = targetPlayer.IsAfterPulling() && targetPlayer.m_pullVictimId == m_id;
                    if (CanPushPlayer(targetPlayer, !knockdown, out dir, out dist))
                    {
                        // If this player has just pulled the target, the push becomes a second
                        // pull toward itself with a takedown.
                        bool pullback = IsAfterPulling() && targetPlayer.m_id == m_pullVictimId;
                        if (pullback)
                            PullPlayer(targetPlayer, -dir, true);
                        else
                            PushPlayer(targetPlayer, dir, knockdown);
                    }
                }
        }
    }

    /// <summary>
    /// Accepts a target only when the horizontal distance is between 0.1 and 1.0 and the height
    /// difference is within ±0.5. When required, the target must lie within 60° of forward (dot ≥
    /// 0.5). Example: target offset (0.3,0,0.4) gives dist 0.5 and dir (0.6,0,0.8); facing (0,0,1)
    /// gives dot 0.8, which passes. On failure `dir` may be left as forward.
    /// </summary>
    bool CanPushPlayer(Player targetPlayer, bool mustLookAt, out Vector3 dir, out float dist)
    {
        dir = Vector3.forward;
        dist = 0.0f;

        // Climbing, crouched, falling or getting up, and drowned players cannot be pushed or
        // pulled.
        if (targetPlayer.m_character.IsClimbing() ||
            targetPlayer.m_character.IsCrouched() ||
            targetPlayer.m_character.IsFallingDownOrGettingUp() ||
            targetPlayer.IsDead())
            return false;

        Vector3 targetPlayerPos = targetPlayer.m_character.transform.position;
        Vector3 playerPos = m_character.transform.position;
        dir = targetPlayerPos - playerPos;
        dir.y = 0.0f;
        dist = dir.magnitude;
        if (dist > 0.1f && dist < 1.0f && targetPlayerPos.y > playerPos.y - 0.5f && targetPlayerPos.y < playerPos.y + 0.5f)
        {
            dir = dir / dist;

            if (mustLookAt)
            {
                float dot = Vector3.Dot(dir, m_character.transform.forward);
                if (dot < 0.5f)
                    return false;
            }

            return true;
        }

        return false;
    }

    void PushPlayer(Player p, Vector3 dir, bool knockdown)
    {
        // A victim pushed again within 0.4 s has a one-in-two chance of knockdown, since
        // `Random.Range(0, 2)` returns 0 or 1.
        if (p.m_pushedTimer > 0.0f)
            if (Random.Range(0, 2) == 0)
                knockdown = true;

        if (knockdown)
            p.Takedown(dir, true);
        else
            p.Push(dir, PushForce, 2);

        p.m_pushedTimer = PushedDuration;

        m_pushLookAt = dir;
        m_pushTimer = PushDuration;
        m_character.ForceRotation(m_pushLookAt);
        m_character.Action((int)GFCharacterBase.StanceAction.Push);

        // On a knockdown the pusher itself also gets a 5.5 velocity along `dir`, keeping its
        // facing.
        if (knockdown)
            Push(dir, 5.5f, 0);
    }

    /// <summary>
    /// A fully submerged player ignores pushes, and a half-submerged one takes 80% of the force (10
    /// becomes 8). `alignMode`: -1 faces against `dir`, 1 faces along it, 2 picks whichever of the
    /// two is closer to the current facing, and 0 keeps the facing.
    /// </summary>
    public void Push(Vector3 dir, float force, int alignMode = 0)
    {
        if (m_behaviorWater.m_underwaterState == PlayerUnderwaterState.Full) return;
        if (m_behaviorWater.m_underwaterState == PlayerUnderwaterState.Half) force *= 0.8f;

        if (alignMode == -1)
            m_character.ForceRotation(-dir);
        else if (alignMode == 1)
            m_character.ForceRotation(dir);
        else if (alignMode == 2)
        {
            float dot = Vector3.Dot(dir, m_character.transform.forward);
            if (dot > 0.0f)
                m_character.ForceRotation(dir);
            else
                m_character.ForceRotation(-dir);
        }

        m_character.m_pushVelocity = dir * force;

        // A push drops the carried item unless BottomLeft is held at that moment.
        if (!m_inputChannel.m_actions[(int)PlayerInput.BottomLeft].m_status)
            DropCarryItem();
    }

    bool CanPull()
    {
        return IsInteractive() && m_character.IsStanding() && m_character.IsGrounded();
    }

    bool IsPulling()
    {
        return m_pullTimer > 0.0f;
    }

    bool IsAfterPulling()
    {
        return m_pullAfterTimer > 0.0f;
    }

    bool IsPulled()
    {
        return m_pulledTimer > 0.0f;
    }

    void ComputePull()
    {
        if (IsPulled())
            m_pulledTimer -= Time.deltaTime;
        if (IsAfterPulling())
            m_pullAfterTimer -= Time.deltaTime;

        if (IsPulling())
        {
            // When the pull ends, the 0.3 s after-pull window opens, enabling the pullback and the
            // counter knockdown.
            m_pullTimer -= Time.deltaTime;
            if (m_pullTimer < 0.0f)
                m_pullAfterTimer = PullAfterDuration;
            m_character.ForceRotation(m_pushLookAt);
            m_character.Action((int)GFCharacterBase.StanceAction.Push);
        }
        else if (CanPull() && (m_inputChannel.m_actions[(int)PlayerInput.BottomLeft].JustPressed()))
        {
            for (int p = 0; p < Game.PlayersCount; ++p)
                if (p != m_id && Game.instance.IsPlayerActive(p))
                {
                    Player targetPlayer = Game.instance.GetPlayer(p);
                    Vector3 dir;
                    float dist;
                    if (CanPushPlayer(targetPlayer, true, out dir, out dist))
                    {
                        // `-dir` points from the target toward this player, so the victim is drawn
                        // in.
                        PullPlayer(targetPlayer, -dir, false);
                    }
                }
        }
    }

    void PullPlayer(Player p, Vector3 dir, bool knowckdown)
    {
        if (m_pullAfterTimer > 0.0f)
            m_pullCounter += 1;
        else
            m_pullCounter = 1;

        // `dir` points from the victim toward the puller, so the puller faces the victim while
        // being pushed back along `dir`, facing unchanged by alignMode -1.
        m_pushLookAt = -dir;
        m_pullTimer = PullDuration;
        m_pullVictimId = p.m_id;

        // A pullback knocks the victim down and always costs it one treasure. A plain pull moves
        // the puller at 6.4 and the victim at 8. The victim's pull skips `Push`, so its water
        // reduction does not apply.
        if (knowckdown)
        {
            Push(dir, PullForce, -1);
            p.Takedown(dir, false);
        }
        else
        {
            Push(dir, PullForce * 0.8f, -1);
            p.Pull(dir, PullForce, m_id);
        }

        m_character.ForceRotation(m_pushLookAt);
        m_character.Action((int)GFCharacterBase.StanceAction.Push);
    }

    void Pull(Vector3 dir, float force, int pulledAggressorId)
    {
        // Being pulled blocks interaction for 0.2 s, and the pulled player faces away from the
        // motion.
        m_pulledTimer = PulledDuration;
        m_character.ForceRotation(-dir);
        m_character.m_pushVelocity = dir * force;
    }

    /// <summary>
    /// A counter takedown also pushes the victim back at 6.5. A treasure is dropped on every
    /// non-counter takedown, and on a counter only when the config allows it.
    /// </summary>
    void Takedown(Vector3 dir, bool counter)
    {
        m_character.Falldown();
        if (counter)
            Push(dir, PushKnockdownForce, -1);
        if (!counter || Config.instance.m_data.m_counterTakedownDrop)
            DropOneTreasure();
    }

    bool CanDance()
    {
        return IsInteractive() && m_character.IsStanding() && m_character.IsGrounded();
    }

    void ComputeDance()
    {
        // Dancing needs both bottom buttons held together while standing on the ground.
        if (CanDance() && m_inputChannel.m_actions[(int)PlayerInput.BottomRight].m_status && m_inputChannel.m_actions[(int)PlayerInput.BottomLeft].m_status)
            m_character.Action((int)GFCharacterBase.StanceAction.Dance1);
    }

    void UpdateLocomotion()
    {
        m_character.m_underwater = 0.0f;
        if (m_runInPlace)
            m_character.m_rigidbody.velocity = Vector3.zero;
        // Zero static friction while moving stops the capsule from sticking; full friction while
        // idle stops it sliding.
        m_collider.material.staticFriction = m_character.IsMoving() ? 0.0f : 1.0f;
    }

    void AdjustByMoveStyle(ref Vector3 direction, ref float moveH, ref float moveV)
    {
        // Zero input leaves `direction` untouched, so `ComputeInput` keeps it at zero.
        if (moveH == 0.0f && moveV == 0.0f)
            return;

        // Adjust move by style
        ConfigDataControls controls = Config.instance.m_data.m_controls[m_id];
        float targetAngle = 0.0f;
        // `m_moveSmooth` 0 is free movement, 2 is cross; any other value snaps to 45° steps
        // without the cross rule. Aligned mode rotates the angle by an extra 45°.
        bool moveFree = controls.m_moveSmooth == 0;
        bool moveCross = controls.m_moveSmooth == 2;
        bool moveAligned = controls.m_moveAligned != 0;
        if (moveAligned)
        {
            direction = Vector3.forward;
            targetAngle = GFMath.GetAngleFromPos(moveH, moveV) - 90.0f + 45.0f;
        }
        else
        {
            direction = Vector3.forward;
            targetAngle = GFMath.GetAngleFromPos(moveH, moveV) - 90.0f;
        }
        // Snaps to the nearest multiple of 45°: 30° gives round(0.67)·45 = 45°, and 20° gives 0°.
        if (!moveFree)
            targetAngle = Mathf.Round(targetAngle / 45.0f) * 45.0f;
        Vector3 targetDir = GFMath.GetDirFromAngle(targetAngle + 90.0f);
        // The analog axes are replaced by the components of the direction at the adjusted angle.
        moveH = targetDir.x;
        moveV = targetDir.z;

        // Cross style keeps only the dominant axis as ±1, so (0.7, 0.3) becomes (1, 0). A near-tie
        // within 0.01, such as a 45° diagonal, reuses last frame's adjusted axes, so the previous
        // straight direction holds.
        if (moveCross)
        {
            float absMoveV = Mathf.Abs(moveV);
            float absMoveH = Mathf.Abs(moveH);
            const float offset = 0.01f;
            if (absMoveH > absMoveV + offset)
            {
                moveH = moveH > 0.0f ? +1.0f : -1.0f;
                moveV = 0.0f;
            }
            else if (absMoveV > absMoveH + offset)
            {
                moveV = moveV > 0.0f ? +1.0f : -1.0f;
                moveH = 0.0f;
            }
            else
            {
                moveH = m_oldMoveH;
                moveV = m_oldMoveV;
            }
        }
    }

	void AddArkWork()
    {
        // Completion is checked again after adding work, so the finish notice fires only on the
        // call that completes the ark.
        if (!Game.instance.m_progression.HasFinishedArkWork())
        {
            ItemsManager.instance.ConsumeItem(m_carryItem);
            m_profile.m_inventory[(int)ItemType.Items]++;
            m_nearArk.OnAddWork();

            if (Game.instance.m_progression.HasFinishedArkWork())
                PageGame.instance.OnArkFinished();
        }
    }

    public void OnDie()
    {
        m_profile.m_deaths++;
        Vector3 pos = transform.position;
        for (int it = (int)ItemType.Wood; it < (int)ItemType.Max; ++it)
        {
            if (m_profile.m_inventory[it] > 0)
                ItemsManager.instance.SpawnLostTreasures(pos, m_profile.m_inventory[it], (ItemType)it);
            m_profile.m_inventory[it] = 0;
        }
        DropCarryItem();
        SetCollider();
    }

    void DropCarryItem()
    {
        if (m_carryItem)
        {
            m_carryItem.OnDrop(this);
            // Dropped items get a tiny upward throw instead of being left in place.
            m_carryItem.ThrowUp(Vector3.up * 0.01f);
            m_carryItem = null;
        }
    }

    /// <summary>
    /// Picks one unit at random, weighted by count, walking cumulative totals. Example: Wood 2 and
    /// the next type 3 give a total of 5; a draw of 3 passes Wood's running total 2 and stops at 5,
    /// so one of the second type drops.
    /// </summary>
    void DropOneTreasure()
    {
        int totalCount = m_profile.GetTreasureCount();
        if (totalCount > 0)
        {
            int treasureNum = Random.Range(0, totalCount);
            totalCount = 0;
            for (int it = (int)ItemType.Wood; it < (int)ItemType.Max; ++it)
            {
                totalCount += m_profile.m_inventory[it];
                if (treasureNum < totalCount)
                {
                    ItemsManager.instance.SpawnLostTreasures(transform.position, 1, (ItemType)it);
                    m_profile.m_inventory[it]--;
                    break;
                }
            }
        }
    }

    void UpdateDebugCommands()
    {
    }
}
