/*
 * Power meter filled by eliminating red and green elements, and able to drop a colour bomb on the
 * board once full. The stored value changes at once, while the shown value only climbs toward it
 * in Update after a fly-to-power event sets autoIncrease. The fill amount and handle rotation
 * follow the shown value. Current points at the most recently awakened instance and is cleared
 * when it is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

using QuabeRex;
public class RedGreenPowerProp : MonoBehaviour 
{
    public int top = 220;
    public int bottom;
    public Image power;
    public Transform handleArea;
    public GameObject fullEffect;
    public GameObject bombAnim;

    private int _realValue = 0;
    private float _showValue = 0;

    /// <summary>
    /// Static, so the tracking source tag is shared by every instance.
    /// </summary>
    private static GotPropSourceType gotSource = GotPropSourceType.Give;

    private bool autoIncrease;
    
    /// <summary>
    /// Fraction of the full count added per frame. With a full count of 20 the display climbs 0.1
    /// per frame, so an empty-to-full climb takes 200 frames at any frame rate.
    /// </summary>
    const float AUTO_INCREASE_SPEED = 0.005f;

    public static RedGreenPowerProp Current
    {
        get { return current; }
    }

    private static RedGreenPowerProp current;

    private int Value
    {
        get { return _realValue; }
        set 
        {
            int fullCount = LevelController.Current.level.redGreenPowerFullCount;
            // The tracker fires only when the value crosses full from below. The value is then
            // clamped to twice the full count. With full 10, going from 8 to 12 tracks once, going
            // from 12 to 15 does not, and 25 is stored as 20.
            if(_realValue < fullCount && value >= fullCount)
            {
                Tracker.Instance.TrackGotProp(0, UserModel.GetSystemId(SysteItemType.Prop,6), 1, ((int)gotSource).ToString());
            }
            
            _realValue = Mathf.Clamp(value, 0, fullCount * 2);
        }
    }

    private float showValue
    {
        get { return _showValue; }
        set
        {
            _showValue = value;
            int fullCount = LevelController.Current.level.redGreenPowerFullCount;

            // The handle shows above zero, and the full effect and bomb animation show only once
            // the display reaches full.
            handleArea.gameObject.SetActive(_showValue > 0);
            fullEffect.SetActive(_showValue >= fullCount);
            bombAnim.SetActive(_showValue >= fullCount);
        }
    }

    private bool isFull
    {
        get { return _realValue >= LevelController.Current.level.redGreenPowerFullCount; }
    }

    private bool _isShowFullAnim;
    private bool updateView;

    private void Awake()
    {
        current = this;
    }

	private void Start () 
    {
        Value = 0;
        showValue = 0;

        ModelBinder.BindProp(ModelPropKey.OnElimRedOrGreenElement.ToString(), OnElimRedOrGreenElement);
        ModelBinder.BindProp(ModelPropKey.OnRedOrGreenFlyToPower.ToString(), OnRedOrGreenFlyToPower);
    }

    private void OnDestroy()
    {
        current = null;
        ModelBinder.UnbindProp(ModelPropKey.OnElimRedOrGreenElement.ToString(), OnElimRedOrGreenElement);
        ModelBinder.UnbindProp(ModelPropKey.OnRedOrGreenFlyToPower.ToString(), OnRedOrGreenFlyToPower);
    }
    
	/// <summary>
	/// 声音全能量
	/// </summary>
	private void FullEnergy()
	{
        gotSource = GotPropSourceType.Give;
        Value += CommonConfig.lemonBoosterEnableCount;
	}
	
	private void Update () 
    {
        LevelModel level = LevelController.Current.level;

        // The display steps up only while autoIncrease is set and it is still behind the real
        // value.
        if (autoIncrease && showValue < Value)
        {
            showValue += level.redGreenPowerFullCount * AUTO_INCREASE_SPEED;
        }

        // This also snaps the display down at once when the real value drops below it, and it
        // stops the climb.
        if(showValue >= Value)
        {
            autoIncrease = false;
            showValue = Value;
        }
        // Image clamps fillAmount to 0..1, so the handle turns at most one full circle. A fill of
        // 0.5 gives -180 degrees.
        power.fillAmount = showValue / LevelController.Current.level.redGreenPowerFullCount;
        handleArea.localEulerAngles = new Vector3(0, 0, power.fillAmount * -360);   
	}

    private void OnElimRedOrGreenElement(object addNum)
    {
        Value += (int)addNum;
    }

    private void OnRedOrGreenFlyToPower(object addNum)
    {
        autoIncrease = true;
    }

    public bool TryUseRedGreenPowerProp()
    {
        LevelController level = LevelController.Current;

        if(level.level.redGreenPowerEnable && !level.isWinningPlayed)
        {
            // Capped at one bomb per use. Value 25 with full 10 gives 2, capped to 1, and Value 7
            // gives 0.
            int colorCount = Mathf.Min(1, Value / level.level.redGreenPowerFullCount);

            if(colorCount > 0)
            {
                // While the display is still catching up, this returns true without flying a bomb
                // or spending charge.
                if(showValue < level.level.redGreenPowerFullCount)
                {
                    return true;
                }

                int colorBombStartPropCount = level.FlyStartPropToRandomCell(
                    transform.position, 
                    new Dictionary<StartPropType, int>(){{StartPropType.ColorBomb, colorCount}},
                    "Effects/Path/RedGreenPower",
                    true
                );

                if(colorBombStartPropCount > 0)
                {
                    // One full count is spent per placed bomb, and the display restarts from 0 and
                    // climbs back to the rest. Value 15 with full 10 leaves 5, and the meter
                    // refills from 0 to 5.
                    Value -= level.level.redGreenPowerFullCount * colorBombStartPropCount;
                    showValue = 0;
                    autoIncrease = true;

                    EventManager.ExecuteEvent<TutorTriggerType, TutorTriggerSubType>(TTEvent.OnSetTutorTriggerData.ToString(), TutorTriggerType.OnTrigger, TutorTriggerSubType.RedGreenPower);

                    return true;
                }
            }
        }
        
        // Returns false when the power is disabled, the win has played, charge is short or no bomb
        // could be placed.
        return false;   
    }

}
