/*
 * Tracks how deep the player stands relative to the water surface and classifies it as normal,
 * half or fully submerged. Staying fully submerged past a time limit drowns the player. `Player`
 * calls `OnUpdate` early in each play update, and its `IsDead` and `Push` read the drowned flag
 * and the underwater state. Once the player has drowned, `UpdateLocomotion` floats the body just
 * below the surface. `UpdateFX` runs last: it plays a splash or ripple when the state changes, and
 * a looping ripple trail with sound while the player wades.
 */
using UnityEngine;

public class PlayerBehaviorWater
{
    private Player m_player;
    public PlayerUnderwaterState m_underwaterState;
    /// <summary>
    /// Last frame's state, compared in `UpdateFX` to detect entering or leaving the water.
    /// </summary>
    private PlayerUnderwaterState m_oldUnderwaterState;
    public bool m_isDrown;
    /// <summary>
    /// Seconds spent fully submerged, reset whenever the player surfaces.
    /// </summary>
    private float m_timeUnderWater;
    private const float PlayerNoseHeight = 1.05f;
    private const float PlayerFeetHeight = 0.3f;
    private const float FloatingUnderWaterHeight = 0.1f;
    private const float FloatingWellUnderWaterHeight = 0.3f;
    private FXObj m_fxRippleTrail;
    public float m_timeUnderWaterLimit = 1.0f;
    private const float RespawnTime = 5.0f;
    /// <summary>
    /// Audio voice handle for the ripple sound; -1 means none is playing.
    /// </summary>
    private int m_sfxRippleTrail = -1;

    public void OnCreatePlayer(Player player)
    {
        m_player = player;
        m_timeUnderWater = 0.0f;
        m_isDrown = false;
    }

    public void OnDestroyPlayer()
    {
        ReleaseRippleFX();
        m_player = null;
    }

    void ComputeUnderwaterState()
    {
        m_oldUnderwaterState = m_underwaterState;

        // Distance is the position's y minus the water level. With water at 2 and y at 1.5, dist
        // is -0.5: below -0.3 gives Half, but not below -1.05, so not Full. A drowned body counts
        // as Full once it is more than 0.3 under.
        m_underwaterState = PlayerUnderwaterState.Normal;
        if (!m_isDrown)
        {
            if (IsPlayerUnderWater(PlayerNoseHeight))
                m_underwaterState = PlayerUnderwaterState.Full;
            else if (IsPlayerUnderWater(PlayerFeetHeight))
                m_underwaterState = PlayerUnderwaterState.Half;
        }
        else
        {
            if (IsPlayerUnderWater(PlayerFeetHeight))
                m_underwaterState = PlayerUnderwaterState.Full;
        }
    }

    public void OnUpdate()
    {
        ComputeUnderwaterState();

        if (!m_isDrown)
        {
            if (m_underwaterState == PlayerUnderwaterState.Full)
            {
                // Drowning triggers once the accumulated time reaches the limit, 1 s by default.
                // After that the counter stops, because `m_isDrown` skips this block.
                if (m_timeUnderWater < m_timeUnderWaterLimit)
                {
                    m_timeUnderWater += Time.deltaTime;
                    if (m_timeUnderWater >= m_timeUnderWaterLimit)
                        Drown();
                }
            }
            else
                m_timeUnderWater = 0.0f;
        }
    }

    public void UpdateLocomotion()
    {
        if (m_isDrown)
        {
            Vector3 vel = Vector3.zero;

            float dist = GetPlayerWaterDistance();
            // Steers the body toward 0.1 below the surface at twice the offset, capped at 14.
            // Example: dist -1.1 gives ofs 1.0, so it rises at 2.
            float ofs = -FloatingUnderWaterHeight - dist;

            float absofs = Mathf.Abs(ofs);
            float sign = Mathf.Sign(ofs);
            vel.y = Mathf.Min(absofs * 2.0f, 14.0f) * sign;

            // Gravity is switched off so the set velocity alone holds the body at the surface.
            m_player.m_character.m_gravity = 0.0f;
            m_player.m_character.m_rigidbody.velocity = vel;
            m_player.m_character.m_underwater = (m_underwaterState == PlayerUnderwaterState.Full) ? 1.0f : 0.0f;
            m_player.m_character.Drown();

            // Blend player height being dead
            float blend = m_player.m_collider.height;
            // Grows the shrunken dead capsule's height back toward 1.8 over time.
            Utils.BlendValueToTarget(ref blend, 1.8f, 2.0f);
            m_player.m_collider.height = blend;
        }
        else
        {
            m_player.m_character.m_underwater = 0.0f;

        }
    }

    public void Drown()
    {
        // Set before `OnDie`, so `Player.SetCollider` already sees the player as dead; respawn
        // follows 5 s later.
        m_isDrown = true;
        m_player.m_mustRespawnTimer = RespawnTime;
        AudioManager.instance.PlaySound(SoundID.Drown, 1.0f, 0.0f, false);
        m_player.OnDie();
    }

    private bool IsPlayerUnderWater(float offset)
    {
        float dist = GetPlayerWaterDistance();
        return dist < -offset;
    }

    private float GetPlayerWaterDistance()
    {
        Vector3 pos = m_player.transform.position;
        return pos.y - Water.GetWaterLevelAt(m_player.transform.position);
    }

    public void UpdateFX()
    {
        bool falling = m_player.m_character.IsFalling();

        // Splash / Ripple
        if (m_oldUnderwaterState != m_underwaterState)
        {
            if (falling)
                Water.PlaySplash(m_player.transform.position, 1.0f, 5.0f);
            else
                Water.PlayRipple(m_player.transform.position, 5.0f);
        }

        // Ripple Trail
        UpdateRippleFX();
    }

    private void ReleaseRippleFX()
    {
        if (m_fxRippleTrail)
        {
            // Detached and left to auto-destroy after stopping, so the effect can finish playing
            // on its own after the handle is dropped.
            m_fxRippleTrail.Detach();
            m_fxRippleTrail.Stop();
            m_fxRippleTrail.m_autoDestroy = true;
            m_fxRippleTrail = null;
        }

        if (m_sfxRippleTrail != -1)
        {
            AudioManager.instance.StopVoice(m_sfxRippleTrail);
            m_sfxRippleTrail = -1;
        }
    }

    void UpdateRippleFX()
    {
        // The trail runs only while half submerged and moving.
        bool ripple = (m_underwaterState == PlayerUnderwaterState.Half && m_player.m_character.IsMoving());
        if (ripple)
        {
            if (m_sfxRippleTrail == -1)
            {
                m_sfxRippleTrail = AudioManager.instance.PlaySound(SoundID.RippleTrail, 0.0f, 0.0f, true);
                if (m_sfxRippleTrail != -1)
                {
                    // Starts the looping sound at one of four offsets, chosen at random.
                    int sample = Random.Range(0, 4); 
                    if (sample == 1)
                        AudioManager.instance.SetVoiceTime(m_sfxRippleTrail, 6.48f);
                    else if (sample == 2)
                        AudioManager.instance.SetVoiceTime(m_sfxRippleTrail, 9.11f);
                    else if (sample == 3)
                        AudioManager.instance.SetVoiceTime(m_sfxRippleTrail, 12.54f);
                }
            }
        }
        else
        {
            if (m_sfxRippleTrail != -1)
            {
                AudioManager.instance.StopVoice(m_sfxRippleTrail);
                m_sfxRippleTrail = -1;
            }
        }

        if (m_sfxRippleTrail != -1)
        {
            // A voice that has stopped is forgotten, so the next rippling frame starts a new one.
            if (AudioManager.instance.IsVoicePlaying(m_sfxRippleTrail))
            {
                AudioManager.instance.SetVoiceVolume(m_sfxRippleTrail, 0.5f);
                AudioManager.instance.SetVoicePos2D(m_sfxRippleTrail, m_player.transform.position);
            }
            else
                m_sfxRippleTrail = -1;
        }

        if (ripple)
        {
            if (!m_fxRippleTrail)
            {
                m_fxRippleTrail = FXManager.instance.PlayFX(FXID.RippleTrail, true);
            }

            if (m_fxRippleTrail)
            {
                // Move FX
                Vector3 dir = m_player.transform.forward;
                float alpha = 1.0f;
                float size = 3.0f;
                Vector3 pos = m_player.transform.position;
                // The effect sits 0.3 ahead of the player along forward, 0.05 above the water
                // there, aligned to the water normal and turned to the player's heading.
                Vector3 fxPos = pos + dir * (PlayerFeetHeight);
                float waterLevel = Water.GetWaterLevelAt(fxPos);
                fxPos.y = waterLevel + 0.05f;
                m_fxRippleTrail.transform.position = fxPos;
                m_fxRippleTrail.transform.up = Water.GetWaterNormal();
                m_fxRippleTrail.SetStartAlpha(alpha);
                m_fxRippleTrail.SetStartSize(size);
                float angle = GFMath.GetAngleFromPos(dir.z, dir.x);
                m_fxRippleTrail.SetStartRotation(angle);

                // Play
                if (!m_fxRippleTrail.IsPlaying())
                    m_fxRippleTrail.Play();
            }
        }
        else
        {
            if (m_fxRippleTrail)
            {
                // When rippling ends, the effect is stopped and left to auto-destroy, and a new
                // one is requested the next time the player ripples.
                m_fxRippleTrail.Stop();
                m_fxRippleTrail.m_autoDestroy = true;
                m_fxRippleTrail = null;
            }
        }
    }
}
