/*
 * Saves a screenshot when F12 is pressed or m_requestCapture is set, in edit mode as well. The
 * capture waits for the end of the frame and builds a file name from the path, the name, an
 * optional resolution and a timestamp. It then saves either through Unity's screenshot call or by
 * rendering the main camera to a PNG.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class ScreenShot : MonoBehaviour {

	public bool m_requestCapture	= false;
	public bool m_customCapture		= false;
	public string m_filePath		= "";
	public string m_fileName		= "shot";
	public bool m_appendDate		= true;
	public bool m_appendResolution	= true;

	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.F12) || m_requestCapture)
		{
			// The request flag is cleared before the coroutine starts, so one request gives one
			// shot.
			m_requestCapture = false;
			StartCoroutine(CaptureShot());
		}
	}

	private IEnumerator CaptureShot()
	{
		yield return new WaitForEndOfFrame();

		// Save shot.
		int width = Screen.width;
		int height = Screen.height;

		string fileName = m_filePath;
		// A slash is added only to a non-empty path that lacks one; e.g. path Shots and name shot
		// at 1920x1080 give Shots/shot_1920x1080, followed by the timestamp and .png.
		if (fileName.Length > 0 && fileName[fileName.Length - 1] != '/')
		{
			fileName += "/";
		}
		fileName += m_fileName;
		if (m_appendResolution)
		{
			fileName += "_" + width.ToString() + "x" + height.ToString();
		}
		if (m_appendDate)
		{
			// Uses a 24-hour clock, so morning and evening shots get different names.
			fileName += "_" + System.DateTime.Now.ToString("yyMMdd_HHmmss");
		}
		fileName += ".png";

		if (m_customCapture)
		{
			CaptureCustomScreenShot(fileName, width, height);
		}
		else
		{
			Application.CaptureScreenshot(fileName);
		}

		Debug.Log("ScreenShot: " + fileName);

		yield return new WaitForSeconds(0.1f);
	}

	private void CaptureCustomScreenShot(string fileName, int resWidth, int resHeight)
	{
		Camera camera = Camera.main;
		
		int depth = 24;
		
		RenderTexture renderTexture = new RenderTexture(resWidth, resHeight, depth);
		camera.targetTexture = renderTexture;
		
		Texture2D captureTexture = new Texture2D(resWidth, resHeight, TextureFormat.ARGB32, false);
		camera.Render();
		
		RenderTexture.active = renderTexture;
		captureTexture.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
		camera.targetTexture = null;
		RenderTexture.active = null; // Added to avoid errors.
		Destroy(renderTexture);
		
		byte[] bytes = captureTexture.EncodeToPNG();
		Destroy(captureTexture);
		
		System.IO.File.WriteAllBytes(fileName, bytes);
	}
}
