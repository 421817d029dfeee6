/*
 * Map button for the magic lamp. It is shown or hidden once per second from ShouldShowMapEntry,
 * opens the lamp popup on click when the icon is available, and otherwise shows an unlock-level
 * tip while pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
using QuabeRex.Utils;

public class MagicLampMapEntry : MonoBehaviour {
    [SerializeField]
    private GameObject content;
    [SerializeField]
    private GameObject tipContent;
    [SerializeField]
    Text tipText;

    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened entry.
    /// </summary>
    public static MagicLampMapEntry instance;


    /// <summary>
    /// Starting at -1 makes the first Update refresh visibility at once; unscaled time keeps the
    /// refresh running while the game is paused.
    /// </summary>
    float timeStamp = -1;
    float timeInterval = 1;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        EventTriggerListener listener = content.GetComponent<EventTriggerListener>();
        listener.onDown += OnDown;
        listener.onUp += OnUp;
        listener.onClick += OnClick;
    }

    public void OnDown(GameObject obj)
    {
        if (MagicLampManager.Instance.ShouldShowIcon)
        {
            return;
        }
        tipText.text = LangConfig.Current.GetLangByKeyFormat("wonderfulLamp.Tips.desc", CommonConfig.magicLampUnlockLevel);
        tipContent.SetActive(true);
    }

    public void OnUp(GameObject obj)
    {
        if (MagicLampManager.Instance.ShouldShowIcon)
        {
            return;
        }
        tipContent.SetActive(false);
    }

    public void OnClick(GameObject obj)
    {
        if (!MagicLampManager.Instance.ShouldShowIcon)
        {
            return;
        }
        PopupPanelManager.Current.ShowMagicLampBox(new MagicLampInfo(transform.position));
    }

    void Update ()
    {
        timeStamp += Time.unscaledDeltaTime;
        if(timeStamp < 0 || timeStamp > timeInterval)
        {
            timeStamp = 0;
            content.SetActive(MagicLampManager.Instance.ShouldShowMapEntry);
        }
    }
}
