/*
 * Drives a sliding settings bar with sound and music toggles and an exit button, reachable through
 * the static Current set in Awake. Open or closed state lives in _activeState. SwitchActiveState
 * changes it by setting the animator's "show" or "hide" bool, and AnimationEnd clears that bool
 * again by name. IsAnimation is true while either bool is set, and most handlers do nothing during
 * that time. The sound and music flags are written straight to the user model and mirrored by
 * enable/disable icons.
 */
using UnityEngine;

public class SettingsBar : MonoBehaviour
{
    public GameObject bg;
    public GameObject uid;
    public UnityEngine.UI.Button btExit;
    public GameObject musicEnable;
    public GameObject musicDisable;
    public GameObject soundEnable;
    public GameObject soundDisable;
    public UnityEngine.UI.Button btSetting;
    public Animator animator;
    
    private bool _activeState;
    public static SettingsBar Current;
    

    private void Awake()
    {
        Current = this;
    }

    // Use this for initialization
    private void Start()
    {
        SoundAble(GameManager.Instance.User.SoundEnabled);
        MusicAble(GameManager.Instance.User.MusicEnabled);
        // _activeState is already false here, so this call returns before touching the animator or
        // the objects.
        SwitchActiveState(false, false);
    }

    public bool IsAnimation
    {
        get
        {
            // A bool stays set from SwitchActiveState until AnimationEnd receives its name.
            return animator.GetBool(_hide) || animator.GetBool(_show);
        }
    }

    void SoundAble(bool able)
    {
        GameManager.Instance.User.SoundEnabled = able;
        soundEnable.SetActive(able);
        soundDisable.SetActive(!able);
    }

    void MusicAble(bool able)
    {
        GameManager.Instance.User.MusicEnabled = able;
        musicEnable.SetActive(able);
        musicDisable.SetActive(!able);
    }

    void SwitchActiveState(bool state, bool playSound = true)
    {
        // Ignores requests during an animation or for the state already held, so a bool is never
        // set while the other is still running.
        if (IsAnimation)
            return;
        if (_activeState == state)
            return;
        _activeState = state;

        if (_activeState)
        {
            animator.SetBool(_show,true);
            bg.SetActive(true);
            if (uid != null) uid.SetActive(true);
            if (playSound) SoundManager.Instance.SetButtonOn();
        }
        else
        {
            animator.SetBool(_hide, true);           
            bg.SetActive(false);          
            if (uid != null) uid.SetActive(false);
            if (playSound) SoundManager.Instance.SetButtonOff();
        }
    }

    private readonly string _hide = "hide";
    private readonly string _show = "show";
    public void AnimationEnd(string name)
    {
        // Callers pass "show" or "hide". Clearing the bool ends IsAnimation and lets the next
        // toggle through.
        animator.SetBool(name,false);
    }

    public void OnTouchOverlay()
    {
        if (_activeState)
        {
            SwitchActiveState(false, true);
        }
    }

    public void OnSound()
    {
        if (IsAnimation)
            return;
        SoundManager.Instance.ToggleButtonOn();
        // Inverts the stored flag rather than reading the icon, so the icons always follow the
        // user model.
        SoundAble(!GameManager.Instance.User.SoundEnabled);
    }
    public void OnMusic()
    {
        if (IsAnimation)
            return;
        SoundManager.Instance.ToggleButtonOn();
        MusicAble(!GameManager.Instance.User.MusicEnabled);
    }

    public void ShowDisplay(bool value)
    {
        gameObject.SetActive(value);
    }
    
    public void OnBtSettingClick()
    {
        if (IsAnimation)
            return;

        LevelBottomBar levelBottomBar = LevelBottomBar.Current;
        // The settings button does nothing while level props are being used.
        if (levelBottomBar != null && levelBottomBar.UsingProps())
            return;

        LevelController levelController = LevelController.Current;
        // Outside a level there is no controller and the button always works. Inside a level it
        // works only when the level is operable and no win animation is playing or has played.
        if (levelController == null || (levelController.IsOperatable() && !levelController.isWinAnimPlaying && !levelController.isWinningPlayed))
        {
            if (levelController ==null && !_activeState)
            {
                // Reported only when opening the bar outside a level.
                GameManager.Instance.EvtelorHelper.ClickIcon(4);
            }
            SwitchActiveState(!_activeState, true);

            if (_activeState && GameManager.Instance.isLevelScene())
            {
                // Opening the bar in a level scene raises the ad-show event with the level-stop
                // interstitial entry.
                QuabeRex.EventManager.ExecuteEvent(TTEvent.OnAdShow.ToString(),AdEntry.interstitialAd_LevelStop);
            }
        }
    }

    public void OnBtExitClick()
    {
        if (IsAnimation)
            return;
        // Toggles the bar first. Then a level scene asks for quit confirmation, the map scene goes
        // to the launcher, and any other scene only gets the toggle.
        SwitchActiveState(!_activeState, true);

        var gameMgr = GameManager.Instance;
        if (gameMgr.isLevelScene())
        {
            PopupPanelManager.Current.ShowQuitConfirmBox();
        }
        else if (gameMgr.isMapScene())
        {
            gameMgr.GotoLauncherScene();
        }
    }
    
    public bool CanEscape()
    {
        // Returns true when escape was used up by closing the open bar, and false when the bar was
        // already closed.
        if (_activeState)
        {
            SwitchActiveState(false, true);
            return true;
        }
        return false;
    }
}
