/*
 * Shows the current user's UID in a Text and refreshes it whenever the UserId model property
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDText : MonoBehaviour
{
    public Text uidText;

    void Awake()
    {
        // Takes the Text from the same GameObject, replacing any value set in the inspector; if
        // none is found, UpdateText does nothing.
        uidText = GetComponent<Text>();
        QuabeRex.ModelBinder.BindProp(ModelPropKey.UserId.ToString(), UpdateText);
    }

    void OnDestroy()
    {
        QuabeRex.ModelBinder.UnbindProp(ModelPropKey.UserId.ToString(), UpdateText);
    }

    void Start()
    {
        UpdateText(null);
    }

    void UpdateText(object value)
    {
        if (GameManager.Instance.User != null && uidText != null)
        {
            uidText.text = "UID:" + GameManager.Instance.User.uid;
        }
    }
}
