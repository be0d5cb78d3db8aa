/*
 * Hides the bar until SetValue receives a positive value, then stretches its ProgressBarNeon child
 * along x.
 */
using UnityEngine;

public class ProgressionBar : MonoBehaviour {
	private void Awake()
	{
		gameObject.SetActive (false);
	}

    public void SetValue(float t)
    {
		if (t <= 0.0f) {
			gameObject.SetActive (false);
			return;
		}
		gameObject.SetActive (true);

		Transform trans = transform.FindChild ("ProgressBarNeon");

		// t becomes the x scale directly, so 0.5 gives half the unscaled width.
		trans.localScale = new Vector3 (t, 0.05f, 0.05f);
    }
}
