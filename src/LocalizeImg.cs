/*
 * Swaps an Image's sprite for the one matching the device language.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex.Utils;

public class LocalizeImg : Localize
{
    private Image _img;
    public Sprite en, cn, fr, jp, es;

    void Start()
    {
        // Cached once; OnLocalize only warns while no Image is found.
        this._img = GetComponent<Image>();
        OnLocalize();
    }

    static void ChangeImg(Image img, Sprite sprite)
    {
        if (sprite != null)
        {
            img.sprite = sprite;
            // Resizes the image to the new sprite's pixel size.
            img.SetNativeSize();
        }
    }

    public override void OnLocalize()
    {
        if (_img == null)
        {
            Debug.LogWarningFormat("{0} need localized but no img ", this.name);
            return;
        }
        // Only five languages have a sprite. Any other language, or a null sprite, leaves the
        // current image and size unchanged.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.English:
                ChangeImg(_img, en);
                break;
            case SystemLanguage.Chinese:
                ChangeImg(_img, cn);
                break;
            case SystemLanguage.French:
                ChangeImg(_img, fr);
                break;
            case SystemLanguage.Japanese:
                ChangeImg(_img, jp);
                break;
            case SystemLanguage.Spanish:
                ChangeImg(_img, es);
                break;
        }
    }
}
