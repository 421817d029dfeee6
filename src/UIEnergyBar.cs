/*
 * Shows the player's energy: either the unlimited-energy time left, or the energy count with a
 * refill countdown or a full label. It refreshes on model change events and once per second from
 * Update. It also plays a drop-in animation that moves and squashes the bar.
 */
using System.Collections;
using DG.Tweening;
using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UIEnergyBar : MonoBehaviour
{
    [SerializeField]
    private GameObject hpBar;
    [SerializeField]
    private Button btAddHp;
    [SerializeField]
    private Text txtHpNum;
    [SerializeField]
    private Text txtHpTime;
    [SerializeField]
    private Text txtHpFull;
    [SerializeField]
    private GameObject addHpIcon;
    [SerializeField]
    private GameObject unLimitEnergyIcon;

    [SerializeField] private AnimationCurve _energyShowCurve;

    [SerializeField] private AnimationCurve _energyXScaleCurve01;
    [SerializeField] private AnimationCurve _energyXScaleCurve02;

    [SerializeField] private AnimationCurve _energyYScaleCurve01;
    [SerializeField] private AnimationCurve _energyYScaleCurve02;



    [SerializeField]
    private float _startScale = 0f;
    [SerializeField]
    private float _flyTime = 0.67f;
    [SerializeField]
    private float _startScale2 = 0.38f;
    [SerializeField]
    private float _endScale = 0.54f;
    
    /// <summary>
    /// Starts at 1 so the first Update refreshes at once.
    /// </summary>
    private float _lastTime = 1f;

    private void Awake()
    {
        ModelBinder.BindProp( ModelPropKey.UserEnergy.ToString(), OnInfoChanged );
        ModelBinder.BindProp(ModelPropKey.OnResetUnLimitedEnergy.ToString(), OnInfoChanged);
        txtHpFull.text = LangConfig.Current.GetLangByKey("fullHeart.full.num");

        UpdateView();
    }

    private void OnDestroy()
    {
        ModelBinder.UnbindProp( ModelPropKey.UserEnergy.ToString(), OnInfoChanged );
        ModelBinder.UnbindProp(ModelPropKey.OnResetUnLimitedEnergy.ToString(), OnInfoChanged);
    }

    public void OnInfoChanged( object data )
    {
        UpdateView();
    }

    private void Update() {
        _lastTime += Time.deltaTime;
        // Redraws about once per second, so countdown text updates without work every frame.
        if (_lastTime >= 1f)
        {
            _lastTime = 0;
            UpdateView();
        }
        
    }

    public void UpdateView()
    {
        // Checks only this object's own active flag, not its parents'.
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (Singleton<GameManager>.Instance.User.EnergyStatus.UnLimitEnergyRemainTime > 0)
        {
            txtHpNum.text = string.Empty;

            unLimitEnergyIcon.SetActive(true);
            txtHpTime.gameObject.SetActive(true);

            int num = Singleton<GameManager>.Instance.User.EnergyStatus.UnLimitEnergyRemainTime;
            txtHpTime.text = TimeUtil.FormatTime(num);

            // For 3600 to 35999 seconds left, the first character of the formatted time is
            // dropped; 7200 s takes this path, while 36000 s does not.
            if (num >= 3600 && num < 36000)
            {
                txtHpTime.text = txtHpTime.text.Substring(1);
            }

            txtHpFull.gameObject.SetActive(false);
            addHpIcon.SetActive(false);
        }
        else
        {
            txtHpNum.text = Singleton<GameManager>.Instance.User.EnergyStatus.Energy + string.Empty;

            unLimitEnergyIcon.SetActive(false);
            addHpIcon.SetActive(true);
            if (Singleton<GameManager>.Instance.User.EnergyStatus.IsFull)
            {
                txtHpTime.gameObject.SetActive(false);
                txtHpFull.gameObject.SetActive(true);
            }
            else
            {
                // Below full, the countdown shows lastEnergyCount as formatted time.
                txtHpTime.text = TimeUtil.FormatTime(Singleton<GameManager>.Instance.User.EnergyStatus.lastEnergyCount);

                txtHpTime.gameObject.SetActive(true);
                txtHpFull.gameObject.SetActive(false);
                addHpIcon.SetActive(true);
            }
        }
    }

    public void onBtAddHpClick(string url)
    {
        // Only opens the energy box and tracks a click while energy is limited.
        if (!Singleton<GameManager>.Instance.User.EnergyStatus.IsUnLimitEnergy)
        {
            Singleton<GameManager>.Instance.EvtelorHelper.ClickIcon(1);

            PopupPanelManager.Current.ShowEnergyBox(new EnergyBoxInfo());
        }
        else if (Singleton<GameManager>.Instance.User.EnergyStatus.IsUnLimitEnergy)
        {
        }
    }

    public void SetEnergyBarVisiable(bool isShow)
    {        
        hpBar.SetActive(isShow);

        // Resets to y = -110, where the show animation ends, so a bar hidden or shown
        // mid-animation rests in place.
        hpBar.transform.localPosition = new Vector3(0, -110f, 0f);
    }

    public void PlayShowEnergyBarAnim()
    {
        StartCoroutine(ExecPlayShowEnergyBarAnim());
    }

    private IEnumerator ExecPlayShowEnergyBarAnim()
    {
        hpBar.SetActive(true);

        // Starts 150 units above the rest position and moves down to it.
        hpBar.transform.localPosition = new Vector3(0, 40f, 0);

        // With the defaults (0, 0.38, 0.54, 0.67) the move takes 0.67 - 0.38 = 0.29 s.
        hpBar.transform.DOLocalMoveY(-110, _flyTime - _startScale2).SetEase(_energyShowCurve);
        
        // _startScale acts as the delay before the squash begins.
        yield return new WaitForSeconds(_startScale);

        // X widens to 1.03 over 0.38 s, narrows to 0.97 over 0.16 s, and settles at 1 over 0.13 s,
        // a total of _flyTime.
        hpBar.transform.DOScaleX(1.03f, _startScale2 - _startScale).SetEase(Ease.Linear).OnComplete(delegate ()
        {
            hpBar.transform.DOScaleX(0.97f, _endScale - _startScale2).SetEase(Ease.Linear).OnComplete(delegate ()
            {
                hpBar.transform.DOScaleX(1f, _flyTime - _endScale).SetEase(Ease.Linear);
            });
        });

        // Y runs the opposite way on the same timing, 0.9 then 1.1 then 1, so the bar squashes
        // while it stretches.
        hpBar.transform.DOScaleY(0.9f, _startScale2 - _startScale).SetEase(Ease.Linear).OnComplete(delegate ()
        {
            hpBar.transform.DOScaleY(1.1f, _endScale - _startScale2).SetEase(Ease.Linear).OnComplete(delegate ()
            {
                hpBar.transform.DOScaleY(1f, _flyTime - _endScale).SetEase(Ease.Linear);
            });
        });



    }
}
