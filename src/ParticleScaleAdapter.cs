/*
 * Sizes particle effects to the main camera. In level scenes the factor is the camera's
 * orthographic size over a fixed reference, and it is divided by the CameraAdapter scale when that
 * scale is non-zero. Start applies the factor once to the transform's local scale and multiplies
 * it into Shuriken, legacy particle and trail values of this object and its active children.
 */
using UnityEngine;

/// <summary>
/// Scales legacy and Shuriken particle parameters.
/// </summary>
public class ParticleScaleAdapter : MonoBehaviour {
	
	void Start ()
	{
	    float scaleFactor = 1.0f;
	    
		if (GameManager.Instance.isLevelScene())
		{
			// A camera size equal to the reference gives 1, and twice the reference gives 2.
			scaleFactor = Camera.main.orthographicSize/9.589852f;
		}

		QuabeRex.CameraAdapter cameraAdapter = Camera.main.GetComponent<QuabeRex.CameraAdapter>();
		// The zero check keeps the division from producing infinity.
		if (cameraAdapter != null && cameraAdapter.cameraScales() != 0)
		{
			scaleFactor /= cameraAdapter.cameraScales();
		}
		
		// scale the transform.
		transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
		
		// scale the components.
		ScaleLegacySystems(scaleFactor);
		ScaleShurikenSystems(scaleFactor);
		ScaleTrailRenderers(scaleFactor);
	}
	
	void ScaleShurikenSystems(float scaleFactor)
	{
	    foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
		{
			// Speed, size and gravity are scaled together, so the motion keeps its shape at the
			// new size.
			ps.startSpeed *= scaleFactor;
			ps.startSize *= scaleFactor;
			ps.gravityModifier *= scaleFactor;
		}
 	}
	
	void ScaleLegacySystems(float scaleFactor)
	{
		ParticleEmitter[] emitters = GetComponentsInChildren<ParticleEmitter>();
        ParticleAnimator[] animators = GetComponentsInChildren<ParticleAnimator>();

        for (int i = 0; i < emitters.Length; i++)
        {
            ParticleEmitter pe = emitters[i];
			// Legacy emitters have sizes and three velocity terms, and all of them get the same
			// factor.
			pe.minSize *= scaleFactor;
			pe.maxSize *= scaleFactor;
			pe.worldVelocity *= scaleFactor;
			pe.localVelocity *= scaleFactor;
			pe.rndVelocity *= scaleFactor;
		}
        for (int i = 0; i < animators.Length; i++)
        {
            ParticleAnimator pa = animators[i];
			// Animator forces are scaled to match the velocities above.
			pa.force *= scaleFactor;
			pa.rndForce *= scaleFactor;
		}
	}
	
	void ScaleTrailRenderers(float scaleFactor)
	{
		var trails = GetComponentsInChildren<TrailRenderer>();

        for (int i = 0; i < trails.Length; i++)
        {
            TrailRenderer tr = trails[i];
            // Only the widths are scaled, and trail time stays unchanged.
            tr.startWidth *= scaleFactor;
            tr.endWidth *= scaleFactor;
        }
	}
}
