/*
 * Moves a missile object toward a target element under constant acceleration, shrinking the target
 * once when it gets close and finishing when a frame's step would reach it. Done fires the
 * optional arrival callback before the base completion.
 */
using UnityEngine;
using QuabeRex.Actions;

public class FollowingMissileCmd : BaseCommand
{
	public delegate void OnMissileArrived();

	private FollowingMissileCmd.OnMissileArrived _missileArrivedCallback;

	private float _acceleration;

	private float _velocity;

	private GameObject _missile;

	private Element _cloverView;

	private Element _elementView;

	private float _distanceToScaleTarget;

	/// <summary>
	/// Chains with zero speeds and no callback, then overrides them; only this constructor sets a
	/// positive scale threshold, so only clover missiles shrink their targets.
	/// </summary>
	public FollowingMissileCmd(Element clover, Element elemView) : this(clover.gameObject, elemView, null, 0f, 0f)
	{
		this._cloverView = clover;
		this._velocity = 2f;
		this._acceleration = 5f;
		this._distanceToScaleTarget = 0.8f;
	}

	public FollowingMissileCmd(GameObject missile, Element elemView, FollowingMissileCmd.OnMissileArrived callback, float velocity, float acceleration)
	{
		this._missile = missile;
		this._elementView = elemView;
		this._missileArrivedCallback = callback;
		this._acceleration = acceleration;
		this._velocity = velocity;
	}

	public override ElementColor GetColor(int idx)
	{
		return ElementColor.None;
	}

	public override int GetElimCount()
	{
		return 0;
	}

	public override void Start()
	{
		base.Start();
		if (this._cloverView != null)
		{
			this._cloverView.ShowAnim("cloverA_flying", true, 0f);
		}
	}

	public override void Update(float deltaTime)
	{
		// Unity makes destroyed objects compare equal to null, so a vanished target ends the
		// command instead of moving toward it.
		if (this._elementView == null)
		{
			Debug.LogErrorFormat("target{0} was destroyed at {1}", new object[]
			{
				this._elementView,
				Time.frameCount
			});
			this.Done();
			return;
		}
		base.Update(deltaTime);
		// Step uses the mean of old and new speed: speed 2, acceleration 5 and deltaTime 0.1 give
		// new speed 2.5 and a step of 0.225.
		float num = this._velocity + this._acceleration * deltaTime;
		float num2 = (this._velocity + num) * 0.5f * deltaTime;
		this._velocity = num;
		float sqrMagnitude = this.vecBetweenMissileAndTarget.sqrMagnitude;
		// The threshold is compared with squared distance; setting it to -1 afterward makes the
		// shrink run only once.
		if (sqrMagnitude < this._distanceToScaleTarget)
		{
			this.ScaleDownTarget();
			this._distanceToScaleTarget = -1f;
		}
		// Arrives when the remaining distance is under this frame's step, snapping onto the target
		// rather than overshooting.
		if (sqrMagnitude < num2 * num2)
		{
			this._missile.transform.localPosition = this._elementView.transform.localPosition;
			this.Done();
		}
		else
		{
			Vector2 vector = num2 * this.vecBetweenMissileAndTarget.normalized;
			this._missile.transform.localPosition += new Vector3(vector.x, vector.y, 0f);
		}
	}

	protected override void Done()
	{
		if (this._missileArrivedCallback != null)
		{
			this._missileArrivedCallback();
		}
		base.Done();
	}

	private void ScaleDownTarget()
	{
		float num = this._elementView.transform.localScale.x;
		MTScaleTo action = new MTScaleTo(0.15f, num * 0.5f);
		this._elementView.RunActions(new MTFiniteTimeAction[]
		{
			action
		});
	}

	private void RotateToTarget()
	{
		Vector2 vector = this.vecBetweenMissileAndTarget;
		// Converts the atan2 angle from radians to degrees.
		this._missile.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(vector.y, vector.x) * 57.29578f);
	}

	private Vector3 vecBetweenMissileAndTarget
	{
		get
		{
			return this._elementView.transform.localPosition - this._missile.transform.localPosition;
		}
	}
}
