/*
 * Captures the screen once at the end of the first frame and shows it in a RawImage. The player
 * can then mail it, send it through an Android share intent or save it to the gallery.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UMTestScript : MonoBehaviour {

	public RawImage screenshotImage;
	internal Texture2D texture2D;

	void Start()
	{
		StartCoroutine(RecordFrame());
	}

	IEnumerator RecordFrame() {
		// Capturing after WaitForEndOfFrame means the frame has finished rendering.
		yield return new WaitForEndOfFrame();
		texture2D = ScreenCapture.CaptureScreenshotAsTexture();
		texture2D.Apply();
		screenshotImage.texture = texture2D;
	}
		

	/// <summary>
	/// Each share method uses texture2D, which stays null until the capture in RecordFrame has run.
	/// </summary>
	public void EmailShare() {

		UM_ShareUtility.SendMail("Blasting atoms in Nuclear Reaction!", "Hey, check out my gameplay screenshot. #NuclearReaction", null, texture2D);

	}

	public void DefaultShare()
	{
		AndroidSocialGate.StartShareIntent("Nuclear Reaction", "Hey, check out my gameplay screenshot. #NuclearReaction", texture2D, string.Empty);
	}

	public void SaveImage()
	{
		UM_Camera.Instance.SaveImageToGalalry(texture2D);
	}

}
