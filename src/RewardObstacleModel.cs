/*
 * Models an element that hands out candy, target and extra-step rewards at half and at zero hp,
 * with amounts copied from its config, and which never reports itself dead.
 */
using UnityEngine;

[System.Serializable]
public class RewardObstacleModel : ElementModel 
{
    public int candyId;
    public int elim50CandyNum;
    public int elim100CandyNum;
    public int elim50TargetNum;
    public int elim100TargetNum;
    public int elim50AddStepNum;
    public AddStepType elim50AddStepType;
    public int elim100AddStepNum;
    public AddStepType elim100AddStepType;
	 
	public bool is50Triger;

    public RewardObstacleModel(ElementConfig conf):base(conf)
    {
        candyId = conf.candyId;
        elim50CandyNum = conf.elim50CandyNum;
        elim100CandyNum = conf.elim100CandyNum;
        elim50TargetNum = conf.elim50TargetNum;
        elim100TargetNum = conf.elim100TargetNum;
        elim50AddStepNum = conf.elim50AddStepNum;
        elim50AddStepType = conf.elim50AddStepType;
        elim100AddStepNum = conf.elim100AddStepNum;
        elim100AddStepType  =conf.elim100AddStepType;
    }

	public override bool IsReadyToTrigger ()
	{
		// Fires when hp falls to half of maxHp (integer division) while the half trigger is not
		// yet marked, and again at zero or below. With maxHp 5, it triggers at hp 2.
		return _isTrigger && ((!is50Triger && hp <= maxHp/2) || !(hp>0));
	}

	public override bool isDead {
		get {return false;}
	}
}
