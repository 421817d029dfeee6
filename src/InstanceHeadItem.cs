/*
 * Shows the head picture for one id and refreshes it when the bound Picture property reports a
 * change for that id. Binding in Start and unbinding in OnDestroy tie the callback to this
 * object's lifetime.
 */
using UnityEngine;
using QuabeRex;
using System.Xml.Schema;

public class InstanceHeadItem : MonoBehaviour
{
    public HeadShot image;

    private string _id;

    void Start()
    {
        ModelBinder.BindProp(ModelPropKey.Picture.ToString(), OnPictureChanged);
    }

    void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.Picture.ToString(), OnPictureChanged);
    }

    public void OnPictureChanged(object changeValue)
    {
        // Changes that arrive while the item is inactive are dropped.
        if (!gameObject.activeSelf)
        {
            return;
        }
        // The change value is cast to string, so the Picture property must carry an id.
        string key = (string)changeValue;
        if (key != this._id)
        {
            return;
        }
        image.UpdateHeadImage(Singleton<GameManager>.Instance.User.GetHeadPicture(_id));
    }

    /// <summary>
    /// Sets the id that later change callbacks are matched against, then draws the picture at once.
    /// </summary>
    public void UpdateInstanceItem(string id)
    {
        _id = id;
        image.UpdateHeadImage(Singleton<GameManager>.Instance.User.GetHeadPicture(_id));
    }
}
