/*
 * Controls the map side bar: a set of SideBarTab children that open and close with an animator,
 * plus two ad entry buttons placed into slot positions. Start sets the static instance, gathers
 * the tabs and moves from Init to Close. It also listens for OnMapSideADEntryChange to lay out the
 * entries. SetSideBarStatus chooses a show or hide animation from the old and new status and
 * updates every tab. AnimationEnd clears the animator bool and, after a hide, refreshes the tab
 * panels that closing left unrefreshed.
 */
using UnityEngine;

public class SideBar : MonoBehaviour
{
    public static SideBar instance;

    public GameObject bgHolder;
    public Animator animator;

    public SideADEntryBase diamondADEntry;
    public SideADEntryBase energyADEntry;
    public Transform[] entryPos;
    private SideBarStatus _status;
    public SideBarStatus status { get { return _status; } }
    private SideBarTab[] _tabs;

    public void OnOpenStatusBgClicked()
    {
        SetSideBarStatus(SideBarStatus.Close);
    }

    // Use this for initialization
    private void Start()
    {
        instance = this;
        _status = SideBarStatus.Init;
        _tabs = GetComponentsInChildren<SideBarTab>(); 
        
        // Going from Init to Close plays no animation, so the tabs are set and refreshed
        // immediately.
        SetSideBarStatus(SideBarStatus.Close);

        QuabeRex.EventManager.RegisterEvent(TTEvent.OnMapSideADEntryChange.ToString(),OnMapSideADEntryChange);
        OnMapSideADEntryChange();
    }

    private void OnMapSideADEntryChange()
    {
        var index = 0;
        // Once the quest level is reached, slot 0 is left free and the entries move down one slot.
        // For example, past that level with both entries open, diamond takes slot 1 and energy
        // takes slot 2, so entryPos needs three positions.
        if (GameManager.Instance.User.CurrMaxLevel >= CommonConfig.questEnableLevel)
        {
            index = 1;
        }

        if (diamondADEntry.IsOpen)
        {
            diamondADEntry.gameObject.SetActive(true);
            diamondADEntry.transform.position = entryPos[index].position;
            // The energy entry takes the next slot only when the diamond entry is shown; otherwise
            // it takes the diamond entry's slot.
            index++;
        }
        else
        {
            diamondADEntry.gameObject.SetActive(false);
        }

        if (energyADEntry.IsOpen)
        {
            energyADEntry.gameObject.SetActive(true);
            energyADEntry.transform.position = entryPos[index].position;
        }
        else
        {
            energyADEntry.gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        QuabeRex.EventManager.UnregisterEvent(TTEvent.OnMapSideADEntryChange.ToString(), OnMapSideADEntryChange);
    }

    public bool IsAnimation
    {
        get
        {
            return animator.GetBool(_hide) || animator.GetBool(_show);
        }
    }

    private readonly string _hide = "hide";
    private readonly string _show = "show";
    public void AnimationEnd(string name)
    {
        if (_hide == name)
        {
            // After a hide finishes, every tab is refreshed, because closing with an animation
            // skips UpdatePanel.
            for(var i =0;i< _tabs.Length;i++)
            {
                _tabs[i].UpdatePanel();
            }           
        }


        animator.SetBool(name,false);
    }

    public void SetSideBarStatus(SideBarStatus status)
    {
        if (IsAnimation)
            return;
        if (_status == status)
            return;
        int animType = 0; // current animation 0=no,1=show,-1=hide;
        // Show plays only when leaving Close, and hide only when going from an open status to
        // Close. Init to Close and switches between two open statuses play nothing. For example,
        // an open tab going to Close gives -1.
        if (_status == SideBarStatus.Close)
        {
            if (status != SideBarStatus.Close)
                animType = 1;
        }
        else
        {
            if (_status !=  SideBarStatus.Close && _status != SideBarStatus.Init && status == SideBarStatus.Close)
                animType = -1;
        }
        _status = status;

        //打开透明底板
        if (_status == SideBarStatus.Close)
        {
            bgHolder.SetActive(false);
            SoundManager.Instance.WindowClose();
            for (var i = 0; i < _tabs.Length; i++)
            {
                _tabs[i].SetStatus(_status);
                // With a hide animation, the refresh waits for AnimationEnd.
                if (animType == 0)
                {
                    _tabs[i].UpdatePanel();
                }
            }
        }
        else
        {
            bgHolder.SetActive(true);
            SoundManager.Instance.WindowOpen();
            for (var i = 0; i < _tabs.Length; i++)
            {
                _tabs[i].SetStatus(_status);
                _tabs[i].UpdatePanel();
            }
        }

        if (animType == 1)
        {
            // Opening is reported before the show animation starts.
            GameManager.Instance.EvtelorHelper.ClickIcon(3);
            animator.SetBool(_show, true);
        }
        else if (animType == -1)
        {
            animator.SetBool(_hide, true);
        }
    }


    public bool CanEscape()
    {
        // Escape closes any open status and is used up. Returns false when the bar is closed or
        // still in Init.
        if (_status != SideBarStatus.Close && _status != SideBarStatus.Init)
        {
            SetSideBarStatus(SideBarStatus.Close);
            return true;
        }
        return false;
    }
}
