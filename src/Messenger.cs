/*
 * Posts one message as a form to a configured URL when the component starts and logs the server's
 * reply or error; the message text is escaped before it is added.
 */
using System.Collections;
using UnityEngine;

public class Messenger : MonoBehaviour
{
	public string message;

	public string url = "http://messenger.example/db/messenger.php";

	public int aid = 10;

	public int to = 2;

	public int from = 1;

    private void Start()
	{
		WWWForm form = new WWWForm();
		form.AddField("set", string.Empty);
		form.AddField("aid", aid.ToString());
		form.AddField("to", to.ToString());
		form.AddField("from", from.ToString());
		form.AddField("message", GFString.EscapeURL(message));
		WWW www = new WWW(url, form);
		StartCoroutine(WaitForRequest(www));
	}

	private IEnumerator WaitForRequest(WWW www)
	{
		// Yielding the WWW suspends the coroutine until the request finishes; a null error means
		// the request succeeded.
		yield return www;
        if (www.error == null)
        {
            Debug.Log("WWW Ok!: " + www.text);
        }
        else
        {
            Debug.Log("WWW Error: " + www.error);
        }
    }
}
