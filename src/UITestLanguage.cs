/*
 * Treats the Text's authored string as a language key and replaces it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITestLanguage : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		Text txt = GetComponent<Text> ();
		txt.text = LangConfig.Current.GetLangByKey (txt.text);
	}
}
