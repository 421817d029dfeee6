/*
 * Controls the sale icon in the main UI. Once a second, CheckActive decides whether the sale
 * should be visible. If it should, it makes sure the icon prefab for the current skin is in place,
 * then refreshes the countdown label. Clicking asks the manager to open the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnlineSaleEntry : MonoBehaviour
{
    [SerializeField]
    private GameObject content;
    [SerializeField]
    private Text countdownText;

    bool isOpen = false;

    private void Start()
    {
        InvokeRepeating("CheckActive", 0, 1);
    }

    private void CheckActive()
    {
        // Visible only if the function is unlocked, the manager reports the activity open, the
        // data model exists, nothing was bought, and the device has a network connection.
        var open = GameManager.Instance.User.FunctionStatus.IsOpen(FunctionType.OnlineSale)
                   && OnlineSaleManager.Instance.IsOpen;
        var model = OnlineSaleManager.Instance.dataModel;
        if (model != null)
        {
            open = open && !model.HasBuy
                   && Application.internetReachability != NetworkReachability.NotReachable;
        }
        else
        {
            open = false;
        }

        if (open)
        {
            var count = content.transform.childCount;
            var itemId = GameManager.Instance.User.GetDataModel<OnlineSaleDataModel>().ItemId;
            var item = OnlineSaleConfig.Instance.items.Find(obj => { return obj.id == itemId; });
            // If the saved item id matches no config entry, the method returns without updating
            // the label or visibility.
            if (item == null)
            {
                return;
            }
            var skin = item.skin;
            // The icon is rebuilt unless content holds exactly one child named after the current
            // skin. The skin name is passed as the new prefab's third argument, and the next check
            // compares against it.
            if (!(count == 1 && content.transform.GetChild(0).name == skin))
            {
                for (var i = 0; i < count; i++)
                {
                    DestroyObject(content.transform.GetChild(i).gameObject);
                }
                var go = MiscUtils.CreatePrefab("OnlineSale/skin_" + skin + "/icon", content.transform, skin);
                if (go == null) return;
                // The countdown label is taken from the newly created icon.
                countdownText = go.GetComponentInChildren<Text>();
            }
        }

        if (countdownText != null)
        {
            countdownText.text = OnlineSaleManager.Instance.CountdownText;
        }

        content.SetActive(open);
    }

    public void OnClick()
    {
        OnlineSaleManager.Instance.ShowBox();
    }
}
