/*
 * Moves the main camera to a target pose held by CameraManager, either directly each frame or by
 * blending from where the camera stood when Blend was called. The setters change the target pose
 * and switch the manager on. Blend records the camera's current pose and starts a timed
 * interpolation, shaped by a curve, towards the target. OnUpdate does nothing until a setter has
 * run, then writes either the blended pose or the target pose to Camera.main on every frame.
 */
using UnityEngine;

//
// Describes a camera pose: position, orientation, and zoom/fov.
//
public struct CameraPose
{
    public Vector3 m_position;
    public Quaternion m_rotation;
    public float m_fov;

    public CameraPose(Vector3 pos, Quaternion rot, float fov)
    {
        m_position = pos;
        m_rotation = rot;
        m_fov = fov;
    }

    public static CameraPose FromCamera(Camera camera)
    {
        return new CameraPose
        {
            m_position = camera.transform.position,
            m_rotation = camera.transform.rotation,
            m_fov = camera.fieldOfView
        };
    }

    public void ToCamera(Camera camera)
    {
        camera.transform.position = m_position;
        camera.transform.rotation = m_rotation;
        camera.fieldOfView = m_fov;
    }

    /// <summary>
    /// Position and field of view interpolate linearly and rotation by spherical interpolation; the
    /// Unity Lerp and Slerp used here clamp t to 0..1.
    /// </summary>
    static public CameraPose Lerp(CameraPose a, CameraPose b, float t)
    {
        return new CameraPose
        {
            m_position = Vector3.Lerp(a.m_position, b.m_position, t),
            m_rotation = Quaternion.Slerp(a.m_rotation, b.m_rotation, t),
            m_fov = Mathf.Lerp(a.m_fov, b.m_fov, t),
        };
    }
}

//
// Camera manager.
//
public class CameraManager : MonoBehaviourSingleton<CameraManager>
{
    /// <summary>
    /// Stays false until SetPose, SetPosition or SetRotation runs; Blend on its own does not switch
    /// it on.
    /// </summary>
    public bool m_active = false;

    [System.NonSerialized]
    public bool m_isBlending;       // Flag to indicate if we're transitioning
    [System.NonSerialized]
    public float m_blendFactor;     // between pose a and b
    [System.NonSerialized]
    public float m_blendDuration;   // and the time it will take

    public delegate void Callback();

    GFCurve m_blendCurve;           // Curve type
    Callback m_blendCallback;       // Callback

    CameraPose m_oldPose;           // Previous pose (to blend from)
    CameraPose m_crtPose;           // Current pose ("a")

    public CameraManager()
    {
        // The default target sits at the origin with identity rotation and a 60 degree field of
        // view.
        m_crtPose = new CameraPose(Vector3.zero, Quaternion.identity, 60);
    }

    //----------------------------------------------------------------------------------------------

    // Blend to new pose:
    public void Blend(float duration,
                      GFCurve curve = GFCurve.Linear,
                      Callback callback = null)
    {
        m_isBlending = true;
        m_blendFactor = 0;
        m_blendDuration = duration;
        m_blendCurve = curve;
        m_blendCallback = callback;
        // The start pose is read from the camera at this moment, while the target pose is read on
        // every update, so the target can be set before or after Blend.
        m_oldPose = CameraPose.FromCamera(Camera.main);
    }

    // Set camera pose:
    public void SetPose(CameraPose pose)
    {
        m_active = true;
        m_crtPose = pose;
    }

    public void SetPosition(Vector3 position)
    {
        m_active = true;
        // Only the position changes, and a blend in progress heads towards the updated target.
        m_crtPose.m_position = position;
    }

    public void SetRotation(Quaternion rotation)
    {
        m_active = true;
        m_crtPose.m_rotation = rotation;
    }

    public void OnUpdate()
    {
        if (!m_active)
        {
            return;
        }

        // Update blend factor
        if (m_isBlending)
        {
            if (m_blendDuration > 0)
            {
                // For example, a 0.5 second blend at 60 frames per second advances about 0.033 per
                // frame and completes after about 30 frames.
                m_blendFactor += Time.deltaTime / m_blendDuration;
                if (m_blendFactor > 1)
                {
                    m_blendFactor = 1;
                    m_isBlending = false;
                }
            }
            else
            {
                // Instant blend:
                m_blendFactor = 1;
                m_isBlending = false;
            }

            // Compute factored blending:
            float blend = GFMath.CurvedDistribution(m_blendFactor, m_blendCurve);
            CameraPose blended = CameraPose.Lerp(m_oldPose, m_crtPose, blend);

            // Apply current pose to camera:
            blended.ToCamera(Camera.main);

            // Blending finished: callback:
            if (!m_isBlending && m_blendCallback != null)
            {
                // Runs once, on the frame the blend completes, after the final pose has been
                // applied.
                m_blendCallback();
            }
        }
        else
        {
            // Blending disabled: apply current pose:
            m_crtPose.ToCamera(Camera.main);
        }
    }
}
