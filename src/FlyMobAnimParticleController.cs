/*
 * When a flight starts, creates a bubble particle chosen by element color under flyParticleHolder,
 * and destroys it 0.5 s after the given flight time.
 */
using UnityEngine;

public class FlyMobAnimParticleController : MonoBehaviour {

	public GameObject flyParticleHolder;
	float landDestoryDelay = 0.5f;
	public void OnShowFlyAnim(ElementColor color, float flyTimeLength)
	{
		var particle = AssetUtility.InstantiatePrefab("Effects/Particle/fly_mob/flyMob_bubble_" + (int)color);
		particle.transform.localPosition = Vector3.zero;
		QuabeRex.Utils.TransformUtil.AddChild(flyParticleHolder.transform, particle.transform, false);

		particle.RunAction(new QuabeRex.Actions.MTSequence(new QuabeRex.Actions.MTDelayTime(flyTimeLength + landDestoryDelay), 
			new QuabeRex.Actions.MTDestroy(0f)));
	}
}
