/*
 * On Awake, treats the sibling Text's authored content as a language key and replaces it with the
 * localized string.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageTextLoader : MonoBehaviour
{
	void Awake ()
	{
		Text txt = GetComponent<Text>();
        txt.text = LangConfig.Current.GetLangByKey(txt.text);
    }
}
