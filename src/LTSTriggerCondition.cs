/*
 * Records the first event that may start a limited-time sale. Activate binds four model-property
 * handlers once. Each handler returns early while a source is already set, so the first qualifying
 * event wins until a caller sets TriggerSource back to None. isTriggered only tests for a non-None
 * source.
 */
using UnityEngine;

public class LTSTriggerCondition
{
	LimitedTimeSaleSource _triggerSource;
	public LTSTriggerCondition()
	{
		_triggerSource = LimitedTimeSaleSource.None;
		_active = false;
	}

	bool _active;
	
	public LimitedTimeSaleSource TriggerSource{ 
		get
		{
			return _triggerSource;
		}
		set
		{
            _triggerSource = value;
		}
	}

	public bool isTriggered
	{
		get
		{
			return _triggerSource != LimitedTimeSaleSource.None;
		}
	}
	
	public void Activate()
	{

        // The daily check calls Activate each time it finds no trigger, so this guard stops the
        // handlers from being bound more than once.
        if (_active)
            return;
        
		_active = true;
		QuabeRex.ModelBinder.BindProp (ModelPropKey.OnCashReduced.ToString (), OnDiamondPaid);
		QuabeRex.ModelBinder.BindProp (ModelPropKey.UserEnergy.ToString(), OnLifeChanged);
		QuabeRex.ModelBinder.BindProp (ModelPropKey.OnPropsUsed.ToString (), OnPropUsed);
		QuabeRex.ModelBinder.BindProp (ModelPropKey.OnMaxLevelFailed.ToString (), OnMaxLevelFailedValueChanged);
	}
	
	

	void OnDiamondPaid(object value)
	{
		if (isTriggered)
			return;
		TriggerSource = LimitedTimeSaleSource.DiamondConsumed;
	}

	void OnPropUsed(object value)
	{
		if (isTriggered)
			return;

		// Props used during a tutorial are not counted as a trigger.
		if (QuabeRex.Singleton<TutorManager>.Instance != null && QuabeRex.Singleton<TutorManager>.Instance.InTutor)
			return;
			
		TriggerSource = LimitedTimeSaleSource.UseItems;
	}
	
	void OnLifeChanged(object value)
	{
		if (isTriggered)
			return;

		int intValue = (int) value;
		// Triggers only when a negative change leaves the user's energy at zero or below.
		if ( intValue < 0 && QuabeRex.Singleton<GameManager>.Instance.User.EnergyStatus.Energy <= 0)
		{
            
			TriggerSource = LimitedTimeSaleSource.LifeDepleted;
		}
		
	}

	void OnMaxLevelFailedValueChanged(object value)
	{
		if (isTriggered)
			return;

		int intValue = (int) value;

		// Triggers on every fifth failure of the max level (5, 10, 15, …); values such as 0 or 7
		// do not trigger.
		if (intValue > 0 && intValue % 5 == 0)
		{
			TriggerSource = LimitedTimeSaleSource.FailedMaxLevel;
		}
	}
}
