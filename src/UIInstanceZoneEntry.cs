/*
 * Shows the instance-zone activity entry only while the activity is open, the activity feature is
 * unlocked and the activity is valid. Update rechecks these each frame and runs the countdown,
 * SwitchDisplay styles the icon and colors by zone name, and a click enters the instance zone.
 */
using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;


public class UIInstanceZoneEntry : LeftIconEntry
{
    public GameObject content;
    public Image iconImage;
    public Text countDown;
    public Outline countDowEffect;

    public Color pinkColor;
    public Color greenColor;
    public Color normalColor;

    public Text desc;

    public Image[] iconBks;

    bool checkOnce;
    void Start()
    {
        SwitchDisplay( false );

        // The first Update only refreshes the activity data; visibility checks begin on the frame
        // after.
        checkOnce = true;
    }

    void Update()
    {
       
        if (checkOnce)
        {
            Singleton<InstanceZoneActivityHelper>.Instance.RefreshActivity();
            checkOnce = false;
            return;
        }
        // These checks run in a set order: a closed activity hides the entry, then a locked
        // feature does, then validity decides the state.
        if (Singleton<InstanceZoneActivityHelper>.Instance.HasOpen==false)
        {
            SwitchDisplay(false);
            return;
        }
        if (!Singleton<GameManager>.Instance.User.FunctionStatus.IsOpen(FunctionType.Activity))
        {
            // Hides only when the entry is showing, so the text setup in SwitchDisplay is not
            // repeated.
            if( content.activeSelf )
            {
                SwitchDisplay( false );
            }
            return;
        }
        if (!content.activeSelf)
        {
            if (Singleton<InstanceZoneActivityHelper>.Instance.isActivityValid == false)
            {
                return;
            }
            SwitchDisplay(true);
        }
        else
        {
            if (Singleton<InstanceZoneActivityHelper>.Instance.isActivityValid==false)
            {
                SwitchDisplay(false);
                return;
            }
        }

        // 倒计时
        if (content.activeSelf)
        {
            // Runs every frame while shown; negative remaining time is clamped to 0 before
            // formatting.
            RefreshTimerText();
        }
    }

    private void RefreshTimerText()
    {
        var lapseTime = Singleton<InstanceZoneActivityHelper>.Instance.GetRemainingTime();
        if( lapseTime < 0 )
        {
            lapseTime = 0;
        }
        countDown.text = TimeUtil.Format( lapseTime );
    }

    private void SwitchDisplay(bool value)
    {
        content.SetActive(value);

        if( value )
        {
            desc.text = LangConfig.Current.GetLangByKey( "UIInstanceZoneEntry.desc" );

            var zoneName = Singleton<InstanceZoneActivityHelper>.Instance.CurrentConf.zoneName;
            // Picks the sprite whose GameObject name equals zoneName; with no match the current
            // sprite stays.
            for( int i = 0; i < iconBks.Length; i++ )
            {
                var icon = iconBks[i];
                if( icon.name == zoneName )
                {
                    iconImage.sprite = icon.sprite;
                    break;
                }
            }

            // Two zone names get their own color, and any other zone uses normalColor for the
            // outline and the description.
            if (zoneName=="greenFiveLevels")
            {
                countDowEffect.effectColor = greenColor;
                desc.color = greenColor;
            }else if (zoneName=="pinkFiveLevels")
            {
                countDowEffect.effectColor = pinkColor;
                desc.color = pinkColor;

            }else
            {
                countDowEffect.effectColor = normalColor;
                desc.color = normalColor;

            }

        }
    }

    public void OnClick()
    {
        // Clicks do nothing unless the activity is active; the zone id and name come from static
        // fields on the helper.
        if( Singleton<InstanceZoneActivityHelper>.Instance.IsActive)
        {
            Singleton<GameManager>.Instance.EvtelorHelper.ClickIcon(5);


            var zoneId=InstanceZoneActivityHelper.instanceZoneId;
          var  zoneName= InstanceZoneActivityHelper.instanceZoneName;

            MapController.current.SwitchToInstanceZone(zoneId, zoneName);
            SoundManager.Instance.WindowOpen();
        }
    }


}
