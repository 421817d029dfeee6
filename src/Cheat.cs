using UnityEngine;

/// <summary>
/// The cheat button: shown only while MTCheat authorises this device; a click opens the cheat box.
/// </summary>
public class Cheat : MonoBehaviour
{
    private static Cheat _current;

    public static Cheat Current
    {
        get
        {
            if (_current == null)
                _current = new GameObject("Cheat").AddComponent<Cheat>();
            return _current;
        }
    }

    void Awake()
    {
        _current = this;
        DontDestroyOnLoad(gameObject);
        EventTriggerListener.Get(gameObject).onClick += OnClick;
    }

    private void OnClick(GameObject go)
    {
        if (MTCheat.Instance != null && MTCheat.Instance.Authorized)
            PopupPanelManager.Current.ShowCheatBox();
    }
}
