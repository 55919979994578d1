/*
 * Fades the Image or RawImage on this object toward fully opaque or fully transparent at a set
 * rate per second, then runs completion actions. Awake caches the graphic and its base colour, so
 * it must run before Activate. Activate sets direction, start alpha and what to do at the end,
 * then turns isActive on. Update steps the alpha each frame until the end value is crossed. It
 * then calls Finish, which can release the network secondary wait, load a scene or quit.
 * Afterwards the object or its parent may be destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace TwoWorldsProject {
	public class FadeScreenController : MonoBehaviour {
		public bool isActive;
		public float speed;
		public bool direction;
		public bool deleteAtEnd;

		private Image image;
		private RawImage rawImage;
		public bool useRawImage;

		private Color color;
		private bool disableSecondaryWait;
		private bool destroyParent;
		private int finishLoadSceneIndex;
		private bool shouldKillApplication;

		private void Awake() {
			if(useRawImage) {
				rawImage = GetComponent<RawImage>();
			} else {
				image = GetComponent<Image>();
			}
			// Only RGB is taken from this cached colour. Every later write rebuilds the colour
			// from it plus a new alpha, so RGB changes made to the graphic after Awake are
			// overwritten.
			color = useRawImage ? rawImage.color : image.color;
			// -1 means no scene load, because Finish loads only when the index is zero or more.
			finishLoadSceneIndex = -1;
		}

		private void Update() {
			if(isActive) {
				float alpha = useRawImage ? rawImage.color.a : image.color.a;
				// Example: speed 2 at deltaTime 0.016 adds 0.032 per frame while fading in, so a
				// fade from 0 reaches 1 in about half a second. The last step can overshoot past 1
				// or below 0, and that value is written as is.
				alpha += (direction ? 1 : -1) * speed * Time.deltaTime;
				if(useRawImage) {
					rawImage.color = new Color(color.r, color.g, color.b, alpha);
				} else {
					image.color = new Color(color.r, color.g, color.b, alpha);
				}
				// Finish runs before any Destroy, so its scene load or quit is started even when
				// this object is removed in the same frame.
				if((direction && alpha >= 1) || (!direction && alpha <= 0)) {
					Finish();
					if(deleteAtEnd) {
						if(destroyParent) {
							Destroy(gameObject.transform.parent.gameObject);
						} else {
							Destroy(gameObject);
						}
					} else {
						if(!direction) {
							// A finished fade-out stops blocking clicks; Activate turns blocking
							// back on.
							(useRawImage ? (Graphic)rawImage : image).raycastTarget = false;
						}
					}
				}
			}
		}

		private void Finish() {
			isActive = false;
			if(disableSecondaryWait && NetworkController.network != null) {
				NetworkController.network.OffSecondaryWait();
			}
			if(finishLoadSceneIndex >= 0) {
				SceneManager.LoadScene(finishLoadSceneIndex);
			}
			if(shouldKillApplication) {
				Application.Quit();
				System.Diagnostics.Process.GetCurrentProcess().Kill();
			}
		}

		/// <summary>
		/// startAlpha is applied immediately, and the fade moves from it toward 1 when dir is true
		/// and toward 0 otherwise. finishScene -1 skips the scene load.
		/// </summary>
		public void Activate(bool dir, float startAlpha, bool disableWait = false, int finishScene = -1, bool delEnd = false, bool destroyParentValue = false, bool killApplication = false) {
			(useRawImage ? (Graphic)rawImage : image).raycastTarget = true;
			direction = dir;
			deleteAtEnd = delEnd;
			destroyParent = destroyParentValue;
			if(useRawImage) {
				rawImage.color = new Color(color.r, color.g, color.b, startAlpha);
			} else {
				image.color = new Color(color.r, color.g, color.b, startAlpha);
			}
			disableSecondaryWait = disableWait;
			finishLoadSceneIndex = finishScene;
			shouldKillApplication = killApplication;
			isActive = true;
		}
	}
}
