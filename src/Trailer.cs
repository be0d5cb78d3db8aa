/*
 * Stages avatars for a trailer scene. On Start it tints four avatar materials, makes the object
 * named Fade opaque black and fades it in over two seconds. The public pose methods disable each
 * avatar's Animator, copy the local rotations of a reference hierarchy onto it, and turn the
 * Animator back on after a delay. Dance sets each avatar's Stance and Action parameters.
 */
using UnityEngine;
using System.Collections;

public class Trailer : MonoBehaviour
{
    public GameObject[] m_avatars;
    public Texture m_avatarMenuCubemap;
    public Transform[] m_avatarPoses;

    float m_fadeSpeed;
    float m_poseDelay = 0.5f;

    void Start()
    {
        // This loop handles exactly four avatars while SetPose and StandInPose use
        // m_avatars.Length, so the array needs at least four entries.
        for (int i = 0; i < 4; ++i)
        {
            GameObject avatarInstance = m_avatars[i];
            SkinnedMeshRenderer r = avatarInstance.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>();
            // Renderer.material gives each renderer its own material instance, so the tint does
            // not change the shared asset.
            Material m = r.material;
            PlayerProfile.FixPlayerMaterial(m, m_avatarMenuCubemap);

            m.color = GFColor.UintToColor(0xFF707070);
        }

        // Setup initial fade material:
        Material fade = GameObject.Find("Fade").GetComponent<MeshRenderer>().material;
        fade.color = new Color(0, 0, 0, 1);
        FadeIn(2);
    }

    /// <summary>
    /// Fade out to black.
    /// </summary>
    public void FadeOut(float duration=2f)
    {
        // A positive speed raises alpha towards opaque and FadeIn's negative speed lowers it; a
        // duration of 2 gives a change of 0.5 per second.
        m_fadeSpeed = 1f / duration;
        // m_fadeSpeed is shared, so starting a new fade also changes the speed of any DoFade
        // coroutine still running.
        StartCoroutine(DoFade());
    }

    /// <summary>
    /// Fade in from black.
    /// </summary>
    public void FadeIn(float duration=2f)
    {
        m_fadeSpeed = 1f / -duration;
        StartCoroutine(DoFade());
    }

    IEnumerator DoFade()
    {
        Material m = GameObject.Find("Fade").GetComponent<MeshRenderer>().material;
        // Starts from whatever alpha the material currently has.
        Color c = m.color;
        bool done = false;
        while (!done)
        {
            c.a += m_fadeSpeed * Time.deltaTime;
            if (c.a > 1)
            {
                c.a = 1;
                done = true;
            }
            else if (c.a < 0)
            {
                c.a = 0;
                done = true;
            }
            m.color = c;
            yield return new WaitForEndOfFrame();
        }
        yield break;
    }

    void SetPoseRec(Transform a, Transform p)
    {
        Debug.Log(a.name + " < " + p.name + " cc=" + a.childCount+" / " + p.childCount);
        // Only local rotations are copied, child by child in index order, so the target hierarchy
        // needs at least as many children as a at every level, in matching order.
        a.localRotation = p.localRotation;
        for (int i = 0; i < a.childCount; ++i)
        {
            Transform a2 = a.GetChild(i);
            Transform p2 = p.GetChild(i);
            SetPoseRec(a2, p2);
        }
    }

    public void SetPoseA()
    {
        SetPose(0, 0.5f);
    }

    public void SetPoseB()
    {
        SetPose(1, 0.6f);
    }

    public void SetPoseC()
    {
        SetPose(2, 0.5f);
    }

    public void SetPoseD()
    {
        SetPose(0, 1f);
    }

    public void SetPoseE()
    {
        SetPose(3, 1f);
    }

    void SetPose(int idx, float delay)
    {
        m_poseDelay = delay;
        // Child 1 of the reference pose and child 1 of each avatar are the hierarchies whose
        // rotations are copied.
        Transform p = m_avatarPoses[idx].GetChild(1);
        for (int i = 0; i < m_avatars.Length; ++i)
        {
            // The Animator is disabled first so that it does not overwrite the copied rotations;
            // StandInPose turns it back on after m_poseDelay seconds.
            m_avatars[i].GetComponent<Animator>().enabled = false;
            Transform a = m_avatars[i].transform.GetChild(1);
            SetPoseRec(a, p);
        }
        StartCoroutine(StandInPose());
    }

    IEnumerator StandInPose()
    {
        // The delay is read when the wait begins, so a later SetPose does not change a wait
        // already running.
        yield return new WaitForSeconds(m_poseDelay);
        for (int i = 0; i < m_avatars.Length; ++i)
        {
            m_avatars[i].GetComponent<Animator>().enabled = true;
        }
    }

    public void Dance()
    {
        // Avatar i gets Action i+1, with Stance set to 1.
        PlayDance(0, 1);
        PlayDance(1, 2);
        PlayDance(2, 3);
        PlayDance(3, 4);
    }

    void PlayDance(int i, int action)
    {
        Animator anim = m_avatars[i].GetComponent<Animator>();
        anim.SetInteger("Stance", 1);
        anim.SetInteger("Action", action);
    }
}
