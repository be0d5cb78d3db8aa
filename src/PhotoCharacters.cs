/*
 * Renders avatar portraits to PNG files: on start a coroutine waits m_captureDelay, freezes time,
 * waits for the end of the frame and renders the main camera into a PNG named after the first
 * object under PlayerSpawn. TakeScreenShot can mask the capture with two textures, which must be
 * readable and at least m_width by m_height.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PhotoCharacters : MonoBehaviour {

	public GameObject[] m_characters;
	public Texture		m_avatarMenuCubemap;
	public Texture2D	m_mask;
	public Texture2D	m_forward;
	public bool			m_useMask = true;
	public int 			m_width = 256;
	public int 			m_height = 256;
	public float		m_captureDelay	= 0.1f;
	public string		m_filePath	= "Sources/2D/PlayersPhotos/player_photo_";


	// Use this for initialization
	void Start ()
	{

		StartCoroutine(CaptureShotsInPlace());
	}

	private IEnumerator CaptureShotsInPlace()
	{
		GameObject o = transform.FindChild("PlayerSpawn").GetChild(0).gameObject;		
		// The animator is switched off so the character stays in a fixed pose for the shot.
		o.GetComponent<Animator>().enabled = false;
	
		Material avatarMaterial = o.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().material;


		yield return new WaitForSeconds(m_captureDelay);
		Time.timeScale = 0.0f;
		yield return new WaitForEndOfFrame();

		
		// With the default path this gives player_photo__ followed by the object name and .png,
		// with two underscores because the path already ends in one.
		string fileName = m_filePath + "_" + o.name + ".png";
		TakeScreenShot(fileName, m_width, m_height);

		Time.timeScale = 1.0f;
		Debug.Log(fileName);		
		yield return new WaitForSeconds(0.1f);
	}

	/// <summary>
	/// Instantiates each prefab in turn under PlayerSpawn, tints its material, captures it to a
	/// two-digit numbered file (01, 02 and so on) and destroys it before moving to the next.
	/// </summary>
	private IEnumerator CaptureShots()
	{		
		int start = 0;
		int end = m_characters.Length;
		for (int i = start; i < end; i++)
		{
			GameObject o = Instantiate(m_characters[i]);
			o.layer = (int)Layers.Default;
			o.transform.SetParent(transform.FindChild("PlayerSpawn"), false);
			o.transform.localPosition = Vector3.zero;
			o.transform.localRotation = Quaternion.identity;

			o.GetComponent<Animator>().enabled = false;
	
			Material avatarMaterial = o.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().material;
			PlayerProfile.FixPlayerMaterial(avatarMaterial, m_avatarMenuCubemap);

			avatarMaterial.color = GFColor.UintToColor(4285821808);
			avatarMaterial.color = GFColor.UintToColor(4287664272);


			yield return new WaitForSeconds(m_captureDelay);
			Time.timeScale = 0.0f;
			yield return new WaitForEndOfFrame();

			
			string fileName = m_filePath + (i + 1).ToString("00") + ".png";
			TakeScreenShot(fileName, m_width, m_height);

			Time.timeScale = 1.0f;
			Debug.Log(fileName);		
			yield return new WaitForSeconds(0.1f);
			
			Destroy(o);		
		}
	}


	private void TakeScreenShot(string fileName, int resWidth, int resHeight)
	{
		Camera camera = Camera.main;

		int depth = 24;

		RenderTexture renderTexture = new RenderTexture(resWidth, resHeight, depth);
		camera.targetTexture = renderTexture;

		Texture2D captureTexture = new Texture2D(resWidth, resHeight, TextureFormat.ARGB32, false);
		camera.Render();

		// ReadPixels copies from the active render texture, so that texture is made active first;
		// afterwards the camera target and the active texture are cleared so rendering goes back
		// to the screen.
		RenderTexture.active = renderTexture;
		captureTexture.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
		camera.targetTexture = null;
		RenderTexture.active = null; // Added to avoid errors.
		Destroy(renderTexture);
		
		if (m_useMask)
		{
			for (int i = 0; i < resHeight; ++i)
			{
				for (int j = 0; j < resWidth; ++j)
				{
					float maskAlpha = m_mask.GetPixel(j, i).a;
					float forwardAlpha = m_forward.GetPixel(j, i).a;
					Color dst = captureTexture.GetPixel(j, i);
					// Masking darkens each colour by the forward alpha and takes alpha from the
					// mask; e.g. colour 0.8 with forward alpha 0.25 becomes 0.6.
					dst = dst * (1.0f - forwardAlpha);
					dst.a = maskAlpha;
					captureTexture.SetPixel(j, i, dst);
				}
			}
		}

		byte[] bytes = captureTexture.EncodeToPNG();
		Destroy(captureTexture);

		System.IO.File.WriteAllBytes(fileName, bytes);
	}
}
