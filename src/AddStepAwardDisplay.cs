using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The extra rewards of an add-moves offer: one copy of the item template per award, each with the
/// award's icon and count. Copies are reused between updates.
/// </summary>
public class AddStepAwardDisplay : MonoBehaviour
{
    [SerializeField] private GameObject _item;

    private List<GameObject> _items = new List<GameObject>();

    public void UpdateDisplay(List<SystemAwardItem> awards)
    {
        _item.SetActive(false);
        int count = awards == null ? 0 : awards.Count;
        while (_items.Count < count)
        {
            GameObject go = Instantiate(_item);
            go.transform.SetParent(_item.transform.parent, false);
            _items.Add(go);
        }
        for (int i = 0; i < _items.Count; i++)
        {
            _items[i].SetActive(i < count);
            if (i >= count) continue;
            Image icon = _items[i].GetComponentInChildren<Image>();
            if (icon != null) icon.sprite = AssetUtility.GetSystemAwardSprite(awards[i]);
            Text num = _items[i].GetComponentInChildren<Text>();
            if (num != null) num.text = "x" + awards[i].num;
        }
        gameObject.SetActive(count > 0);
    }
}
