/*
 * Map button that steps to the previous or next zone while open, with openItem and closeItem shown
 * to match its state.
 */
using UnityEngine;
using DG.Tweening;

public class ZoneNaviButton : MonoBehaviour
{
    // 增加两张图片表现关闭和打开状态
    public GameObject openItem;
    public GameObject closeItem;

    public bool preButton;
    bool _isOpen;

    /// <summary>
    /// Write-only; an item left null is skipped.
    /// </summary>
    public bool IsOpen
    {
        set {
            _isOpen = value;
            if (openItem != null) {
                openItem.SetActive(_isOpen);
            }
            if (closeItem != null) {
                closeItem.SetActive(!_isOpen);
            }
        }
    }

    public void UpdatePosition(Transform basePosition)
    {
        if (basePosition != null) {
            gameObject.SetActive(true);
            transform.position = basePosition.position;
        }
        else {
            gameObject.SetActive(false);
        }
    }

    public void OnClick()
    {
        // The cheat flag allows switching even while closed; preButton picks zoneIndex - 1 and
        // otherwise + 1, so zone 3 goes to 2 or 4.
        if (_isOpen || GameManager.Instance.IsCheat)
        {
            SoundManager.Instance.MapTeleporter();
            int value = MapController.current.currZone.zoneIndex + (preButton ? -1 : 1);
            MapController.current.SwitchZone(value);
        }
    }
}
