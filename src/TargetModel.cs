/*
 * Tracks one level goal: how many of an item are required and how many have been cleared, both
 * held in SecurityInt. A target whose config count is 0 is dynamic, and its requirement grows
 * through AddNumReq; fixed targets ignore that call. EqualItem decides which cleared items count
 * toward the goal, AddNumElim records them, and changes are announced through ModelBinder under
 * the LevelTargets key using TargetModelChangeInfo.
 */
using QuabeRex;
using UnityEngine;
using QuabeRex.Utils;

//关卡目标
public class TargetModel {
	
	private TargetConfig _conf;

	private SecurityInt _numReq=new SecurityInt(0);//需要数量
	private SecurityInt _numElim=new SecurityInt(0);//已经消除的数量
    
    public TargetModel()
    {        
        // Takes the requirement from a default TargetConfig.
        _conf = new TargetConfig();
        _numReq.Value = _conf.num;
        _numElim.Value = 0;

    }
	public TargetModel(TargetConfig conf)
    {
		_conf = conf;
		_numReq.Value = _conf.num;
		_numElim.Value = 0;
	}

	public ItemType type {
		get{
			return _conf.type;
		}
	}

	public int subType {
		get{
			return _conf.subType;
		}
	}

	public ElementColor color {
		get{
            return _conf.color;
            
        }
	}

	public int numReq {
		get{
			return _numReq.Value;
		}
	}

	public bool isDynamic{
		get{
			return _conf.num == 0;
		}
	}
    

    public int numElim{
		get{
			return _numElim.Value;
		}
	}

    public bool isComplete {
        get{
            
            // A zero requirement never completes, so a dynamic target stays open until something
            // is added to it.
            return (_numReq.Value>0 && _numElim.Value >=_numReq.Value);
        }
    }
    public string resource
    {
        get {
			return _conf.GetResourceURL(); 
        }
    }


    /// <summary>
    /// Sets cleared equal to required, which completes the target only when the requirement is
    /// above 0.
    /// </summary>
    public void SetCheatWin()
    {
        _numElim.Value = _numReq.Value;
    }



    public string GetRemain()
    {
		string str = string.Empty;
		str = "type:" + type.ToString() + " Color:" + color.ToString() + " Rest:" + GetRemainNum().ToString() + " Res:" + resource;
        return str;
    }


    /// <summary>
    /// With 10 required, 7 cleared leaves 3 and 12 cleared leaves 0. With no requirement, it
    /// reports the cleared count, but never less than 1.
    /// </summary>
    public int GetRemainNum()
    {
        if (_numReq.Value > 0)
        {
            if(_numReq.Value - _numElim.Value>0){
                return _numReq.Value - _numElim.Value;
            }
            return 0;
		}

		//无需求数量
		return Mathf.Max(_numElim.Value,1);
    }

	//这个目标是否等同传入的物体(data)
	public bool EqualItem(ItemType type, int subType, ElementColor color = ElementColor.None){
		if(type == this.type){
			if(type == ItemType.Collection){//搜集物体不论子类型是什么都只与子类型作比较
                if (subType == this.subType)
                {
                    return true;
                }
                return false;
			}else{
				if(subType == this.subType){
					if(type == ItemType.Element){
						if(subType == (int)ElementType.ColorBomb || subType == (int)ElementType.Cookie){
							return true;     //扫把无对应颜色
						}
					}
					return color == this.color;//除搜集及搜集以外的情况都要考虑颜色
				}
			}
		}
		return false;
	}


    public void AddNumReq(int num)
    {
        if (!isDynamic)
        {
            return;
        }
        // Announces a positive change of num, with no animation.
        _numReq.Value += num;

        ModelBinder.OnPropChanged(ModelPropKey.LevelTargets.ToString(), new TargetModelChangeInfo(this, num, false, false), 0f);

    }


   public void AddNumElim(int num)
    {
        // Only a hit on a target that is not yet complete marks the round as effective. The check
        // runs before the count increases, so the hit that completes the target still counts.
        if (!isComplete)
        {
            LevelController.Current.levelLog.MarkRoundEffective();
        }

        _numElim.Value += num;

        // Collection, Obstacle and Addition targets and the listed element subtypes send no
        // notification here. Every other target announces -num as its change.
        if(type == ItemType.Collection)
        {
        }
        else if(type == ItemType.Obstacle)
        {
        }
        else if(type == ItemType.Addition)
        {
        }
        else if(type == ItemType.Element && 
            (subType == (int)ElementType.ColorBomb || 
            subType == (int)ElementType.Cookie || 
                subType == (int)ElementType.ChocolateBone || 
                subType == (int)ElementType.PopcornBucket || 
                subType == (int)ElementType.Candy || 
                subType == (int)ElementType.JellyCat || 
                subType == (int)ElementType.JellyDog|| 
                subType == (int)ElementType.JellySheep|| 
                subType == (int)ElementType.JellyCat3 ||
                subType == (int)ElementType.WeeksCollection // its flight to the weeks clock counts it
                ))
        {
            //已经被加上了
        }
        else
        {
            ModelBinder.OnPropChanged(ModelPropKey.LevelTargets.ToString(), new TargetModelChangeInfo(this, -num, false, false), 0f);
        }
    }
}

public class TargetModelChangeInfo
{
    public bool isWeekProp = false;
    public bool showAnim = false;
    public int changeValue = 0;
    public TargetModel targetModel = null;


    public TargetModelChangeInfo(TargetModel targetModel_, int changeValue_, bool showAnim_, bool isWeekProp_ = false)
    {
        targetModel = targetModel_;
        changeValue = changeValue_;
        showAnim = showAnim_;
        isWeekProp = isWeekProp_;
    }
}
