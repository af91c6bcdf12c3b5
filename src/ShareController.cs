/*
 * Shares a best-score screenshot: ShareBestScore starts the BestScore coroutine unless one is
 * already running, and that coroutine saves the screen as BestScore.png in persistent data, then
 * opens the native share dialog with the title as subject and the message followed by the Android
 * share URL. The static Instance is whichever object ran Awake last.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public class ShareController : MonoBehaviour
{
	private static ShareController _instance;
	private bool shareStarted;


	public static ShareController Instance
	{
		get { return _instance; }
	}

	private void Awake()
	{
		_instance = this;
	}

	public void ShareBestScore(string title, string message)
	{
		if (shareStarted)
		{
			return;
		}

		StartCoroutine(BestScore(title, message));
	}

	private IEnumerator BestScore(string title, string message)
	{
		shareStarted = true;

        // ReadPixels must wait for the end of the frame so the rendered screen is complete.
        yield return new WaitForEndOfFrame();

	    //generate new screen shot
		string fileName = "BestScore.png";
		string destination = Path.Combine (Application.persistentDataPath, fileName);

	    Texture2D screenTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);
		screenTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		screenTexture.Apply();

		byte[] dataToSave = screenTexture.EncodeToPNG();
		Destroy(screenTexture);
		File.WriteAllBytes(destination , dataToSave);

		string urlText = GameSettings.Instance.shareAndroidUrl;
		message = message + " " + urlText;

		Dictionary<string, string> prms = new Dictionary<string, string>();
		prms.Add("android.intent.extra.SUBJECT", title);
		prms.Add("android.intent.extra.TEXT", message);

		NativePluginManager.ShowShareDialog (string.Empty, string.Empty, urlText, null, prms);

		shareStarted = false;
	}
}
