/*
 * Scales a background sprite to the camera area reported by CameraAdapter. Start reads cameraSize
 * and falls back to this object's own SpriteRenderer and transform when none is assigned.
 * SetBackgroundSize works out a scale for each axis and applies one according to fitter: Width or
 * Default match the width, Height matches the height, Max covers the area, Min fits inside it and
 * Full stretches both axes.
 */
using UnityEngine;

public class UIBackgroundAdjustor : MonoBehaviour {
	private Rect cameraSize;

	[SerializeField]	private FitterPattern fitter;

	[SerializeField]	private SpriteRenderer spriteBg;
	[SerializeField]	private Transform transformBg;

	void Start()
	{
		cameraSize = Camera.main.GetComponent<QuabeRex.CameraAdapter>().cameraSize;
		// When only transformBg is set in the inspector, it is overwritten with this transform.
		if (spriteBg == null)
		{
			spriteBg = gameObject.GetComponent<SpriteRenderer>();
			transformBg = transform;
		}
		else
			transformBg = spriteBg.transform;

		SetBackgroundSize ();
	}

	void SetBackgroundSize()
	{
		float originWidth = spriteBg.bounds.size.x;
		float originHeight = spriteBg.bounds.size.y;
		
		//w=s*c/s;	h=s*c/s
		float scaleWidth = this.transform.localScale.x * cameraSize.width/ originWidth;
		// Bounds are in world space and already include the current scale, so the ratio is
		// multiplied by localScale: at scale 1 with a camera width of 10 and a sprite width of 5,
		// scaleWidth is 2.
		float scaleHeight = this.transform.localScale.y * cameraSize.height/originHeight;
		Vector3 bgScale = Vector3.zero;
		
		/*如果没有设置fitter 则使用FitterPattern.Width */
		if (fitter == FitterPattern.Default || fitter == FitterPattern.Width)
		{
			bgScale = new Vector3(scaleWidth, scaleWidth, 1);
		}
		else if (fitter == FitterPattern.Max)
		{
			// Max keeps the aspect ratio and leaves no gap, cropping the other axis; Min below
			// keeps the whole sprite visible and can leave bars.
			bgScale = new Vector3(Mathf.Max(scaleWidth, scaleHeight), Mathf.Max(scaleWidth, scaleHeight), 1);
		}
		else if (fitter == FitterPattern.Min)
		{
			bgScale = new Vector3(Mathf.Min(scaleWidth, scaleHeight), Mathf.Min(scaleWidth, scaleHeight), 1);
		}
		else if (fitter == FitterPattern.Height)
		{
			bgScale = new Vector3(scaleHeight, scaleHeight, 1);
		}
		else if (fitter == FitterPattern.Full)
		{
			bgScale = new Vector3(scaleWidth, scaleHeight, 1);
		}
		transformBg.localScale = bgScale;
	}
}
