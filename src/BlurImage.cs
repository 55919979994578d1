/*
 * Renders a normally inactive camera once, on request, and blurs its target texture into
 * outTexture using the inherited Blur routine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SuperBlur;

public class BlurImage : SuperBlurBase {

	public RenderTexture outTexture;
	public Camera screenCamera;

	private RenderTexture screenTexture;

	// Use this for initialization
	void Start () {
		screenTexture = screenCamera.targetTexture;
		screenCamera.gameObject.SetActive(false);
	}

	public void BlurTexture()
	{
		StartCoroutine(TakeScreenTask());
	}

	public void TakeScreen()
	{
	}

	IEnumerator TakeScreenTask()
	{
		// The camera is enabled only for this manual render, so it does not draw every frame.
		yield return new WaitForEndOfFrame();
		screenCamera.gameObject.SetActive(true);
		screenCamera.Render();
		Blur(screenTexture, outTexture);
		screenCamera.gameObject.SetActive(false);
	}
}
