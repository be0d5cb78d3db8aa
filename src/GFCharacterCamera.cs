/*
 * Third-person orbit camera for the player on this object. Each LateUpdate reads mouse and
 * per-player controller axes into yaw and pitch, clamps the pitch, and places m_camera at a
 * yaw-rotated pivot plus an aim-rotated offset. When the view to the player is blocked, the camera
 * is pulled closer. m_camera must be assigned before Awake, which records the starting distance
 * and field of view.
 */
using UnityEngine;

public class GFCharacterCamera : MonoBehaviour
{
    public Vector3 pivotOffset = new Vector3(0.0f, 1f, 0.0f);
    public Vector3 camOffset = new Vector3(0.0f, 0.7f, -3.0f);
    public float smooth = 10f;

    public Vector3 aimPivotOffset = new Vector3(0.0f, 1.7f, -0.3f);
    public Vector3 aimCamOffset = new Vector3(0.8f, 0f, -1f);

    public float horizontalAimingSpeed = 400f;
    public float verticalAimingSpeed = 400f;
    public float maxVerticalAngle = 30f;
    public float flyMaxVerticalAngle = 60f;
    public float minVerticalAngle = -60f;
    public float mouseSensitivity = 0.3f;

    public int m_playerIndex;
    public Transform m_camera;

    public float sprintFOV = 100f;

    // private variables
    private Transform player;

    public Texture2D crosshair;

    private float angleH = 0;
    private float angleV = 0;
    private Transform cam;
    private Vector3 relCameraPos;
    private float relCameraPosMag;
    private Vector3 smoothPivotOffset;
    private Vector3 smoothCamOffset;
    private Vector3 targetPivotOffset;
    private Vector3 targetCamOffset;

    private float defaultFOV;
    private float targetFOV;

    void Awake()
    {
        player = transform;
        cam = m_camera;

        relCameraPos = cam.position - player.position;
        // This ray length for the blocker checks is the starting camera distance minus 0.5 m.
        relCameraPosMag = relCameraPos.magnitude - 0.5f;

        smoothPivotOffset = pivotOffset;
        smoothCamOffset = camOffset;

        defaultFOV = cam.GetComponent<Camera>().fieldOfView;
    }

    void LateUpdate()
    {
        
        // mouse normal rotation
        angleH += Mathf.Clamp(Input.GetAxis("MouseX"), -1f, 1f) * horizontalAimingSpeed * Time.deltaTime;
        angleV += Mathf.Clamp(Input.GetAxis("MouseY"), -1f, 1f) * verticalAimingSpeed * Time.deltaTime;

        // controller normal rotation
        string ctrl = "P" + ((m_playerIndex + 1).ToString());
        angleH += Mathf.Clamp(Input.GetAxis(ctrl + "CamH"), -1f, 1f) * horizontalAimingSpeed * Time.deltaTime;
        angleV += Mathf.Clamp(Input.GetAxis(ctrl + "CamV"), -1f, 1f) * verticalAimingSpeed * Time.deltaTime;

        angleV = Mathf.Clamp(angleV, minVerticalAngle, maxVerticalAngle);

        // fps/tps
        Quaternion camYRotation = Quaternion.Euler(0, angleH, 0);
        // Yaw alone rotates the pivot, while yaw plus pitch rotates the camera offset and view.
        Quaternion aimRotation = Quaternion.Euler(-angleV, angleH, 0);
        cam.rotation = aimRotation;

        targetPivotOffset = pivotOffset;
        targetCamOffset = camOffset;
        targetFOV = defaultFOV;

        // Eases the field of view back toward its starting value by a fraction of delta time each
        // frame.
        cam.GetComponent<Camera>().fieldOfView = Mathf.Lerp(cam.GetComponent<Camera>().fieldOfView, targetFOV, Time.deltaTime);

        // position check
        Vector3 testPivot = player.position + camYRotation * targetPivotOffset;
        Vector3 testCamOffset = targetCamOffset;
        
        // Steps the offset's z from its target (for example -3) toward 0 in 0.5 m steps, up to
        // seven positions. The first clear position wins, and 0 is used when none is clear.
        for (float f = targetCamOffset.z; f <= 0f; f += 0.5f)
        {
            testCamOffset.z = f;
            if (DoubleViewingPosCheck(testPivot + aimRotation * testCamOffset) || f == 0f)
            {
                targetCamOffset.z = testCamOffset.z;
                break;
            }
        }

        // With smooth 10 and a 0.02 s frame, each offset closes 20% of its remaining gap per
        // frame.
        smoothPivotOffset = Vector3.Lerp(smoothPivotOffset, targetPivotOffset, smooth * Time.deltaTime);
        smoothCamOffset = Vector3.Lerp(smoothCamOffset, targetCamOffset, smooth * Time.deltaTime);
        cam.position = player.position + camYRotation * smoothPivotOffset + aimRotation * smoothCamOffset;
    }

    bool DoubleViewingPosCheck(Vector3 checkPos)
    {
        float playerFocusHeight = 0.9f;
        // The line must be clear both from the camera to a point 0.9 m above the player's feet and
        // back again.
        return ViewingPosCheck(checkPos, playerFocusHeight) && ReverseViewingPosCheck(checkPos, playerFocusHeight);
    }

    bool ViewingPosCheck(Vector3 checkPos, float deltaPlayerHeight)
    {
        RaycastHit hit;
        // cast the desired lookat vector to see if there are any blockers
        if (Physics.Raycast(checkPos, player.position + Vector3.up * deltaPlayerHeight - checkPos, out hit, relCameraPosMag))
        {
            // if the hit is not the player
            if (hit.transform != player && !hit.transform.GetComponent<Collider>().isTrigger)
            {
                return false;      
            }
        }
        return true;
    }

    bool ReverseViewingPosCheck(Vector3 checkPos, float deltaPlayerHeight)
    {
        RaycastHit hit;
        // cast the desired lookat vector to see if there are any blockers
        if (Physics.Raycast(player.position + Vector3.up * deltaPlayerHeight, checkPos - player.position, out hit, relCameraPosMag))
        {
            // if the hit is not the player
            if (hit.transform != player && hit.transform != transform && !hit.transform.GetComponent<Collider>().isTrigger)
            {
                return false;
            }
        }
        return true;
    }
}
