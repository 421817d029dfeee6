/*
 * Uses a Text component's starting text as a language key and replaces it with the translation
 * from LangConfig.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex.Utils;

public class LocalizeText : Localize
{
    private Text _text;
    private string _value;

    void Start()
    {
        this._text = GetComponent<Text>();
        if (_text == null)
        {
            Debug.LogWarningFormat("{0} need localized but no text ", this.name);
            return;
        }
        // The key is captured once, so later calls translate from it rather than from text already
        // replaced.
        _value = _text.text;
        OnLocalize();
    }

    static void ChangeText(Text text, string textStr)
    {
        if (!string.IsNullOrEmpty(textStr))
            text.text = textStr;
    }

    public override void OnLocalize()
    {
        if (_text == null)
        {
            Debug.LogWarningFormat("{0} need localized but no text ", this.name);
            return;
        }

        // Before the language config loads, nothing changes; an empty translation also keeps the
        // text.
        if (!LangConfig.Current.IsLoaded)
            return;
        ChangeText(_text, LangConfig.Current.GetLangByKey(_value));
    }
}
