/*
 * Reads one player's input axes each frame and passes them to the character on the same object.
 * Axis names are prefixed with P and the player number, so m_playerIndex 0 reads P1MoveH, P1Run
 * and so on. Movement is relative to the flattened forward of a camera, taken from the inspector,
 * a GFCharacterCamera on the object, or else the main camera. Update then runs the character's
 * ground, move, jump, fall, velocity and animation steps in a fixed order.
 */
using UnityEngine;

[RequireComponent(typeof(GFCharacterBase))]
public class GFPlayerController : MonoBehaviour
{
    public int m_playerIndex = 0;
    private GFCharacterBase m_character;
    public Transform m_cameraTransform;
    public bool m_axisAligned = true;
    public bool m_moveEnabled = true;
    public bool m_runEnabled = true;

    private void Awake()
    {
        // An assigned transform wins; otherwise the character camera is tried, then Camera.main.
        if (!m_cameraTransform)
        {
            GFCharacterCamera camera = GetComponent<GFCharacterCamera>();
            if (camera && camera.m_camera)
            {
                m_cameraTransform = camera.m_camera.transform;
            }
        }
        if (!m_cameraTransform)
        {
            m_cameraTransform = Camera.main.transform;
        }

        m_character = GetComponent<GFCharacterBase>();
    }

    private void Update()
    {
        // Locomotion state is cleared each frame before the new input is applied.
        m_character.ResetLocomotion();

        string ctrl = "P" + (m_playerIndex + 1);

        Vector3 forward = m_cameraTransform.forward;
        // The vertical component is removed so that looking up or down does not tilt the move
        // direction.
        forward.y = 0;
        forward.Normalize();

        float crossH = 0;
        float crossV = 0;
        if (m_moveEnabled)
        {
            crossH = Input.GetAxis(ctrl + "MoveH");
            crossV = Input.GetAxis(ctrl + "MoveV");

            // Snaps movement to the dominant stick axis along world X or Z, ignoring the camera,
            // at full input; for example, H -0.7 and V 0.2 move along world -X. Equal magnitudes
            // leave the camera-relative input unchanged.
            if (m_axisAligned)
            {
                // One axis at a time:
                if (Mathf.Abs(crossV) > Mathf.Abs(crossH))
                {
                    forward.z = crossV > 0.0f ? 1 : -1;
                    forward.x = 0.0f;
                    crossV = 1.0f;
                    crossH = 0.0f;
                }
                else if (Mathf.Abs(crossH) > Mathf.Abs(crossV))
                {
                    forward.x = crossH > 0.0f ? 1 : -1;
                    forward.z = 0.0f;
                    crossV = 1.0f;
                    crossH = 0.0f;
                }
            }
        }

        float crossRun = 0;
        if (m_runEnabled)
        {
            crossRun = Input.GetAxis(ctrl + "Run");
        }
        // For run, crouch and jump, any positive axis value counts as pressed.
        bool run = crossRun > 0.0f;
        bool strafe = (Input.GetAxis(ctrl + "Strafe") > 0.0f);
        bool crouch = (Input.GetAxis(ctrl + "Crouch") > 0.0f);
        bool jump = (Input.GetAxis(ctrl + "Jump") > 0.0f);
        bool fireTouch = (Input.GetAxis(ctrl + "Fire") > 0.0f);

        // Hand the input to the character, in the order Player.UpdateInPlay uses.
        Vector3 direction = (forward * crossV + new Vector3(forward.z, 0.0f, -forward.x) * crossH).normalized;
        m_character.ComputeGroundInfo();
        // The direction adds forward scaled by the vertical axis to its right-hand perpendicular
        // (z, 0, -x) scaled by the horizontal axis, and moving is false only when both axes are
        // exactly zero.
        m_character.ComputeMove(crossH != 0.0f || crossV != 0.0f, direction, crouch, run);
        if (jump)
        {
            m_character.Jump();
        }
        m_character.ComputeFall();
        m_character.ComputeVelocity();
        m_character.ApplyAnimation();
    }

    public void SetMoveEnabled(bool enabled)
    {
        m_moveEnabled = enabled;
    }

    public void SetRunEnabled(bool run)
    {
        m_runEnabled = run;
    }
}
