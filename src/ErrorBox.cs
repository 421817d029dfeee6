/*
 * A single error panel. The first instance registers itself as the static current and later ones
 * destroy themselves. Show sets the text and scrolls to the top, and Hide clears the registration
 * before destroying the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ErrorBox : MonoBehaviour 
{
	public GameObject eventSystem;
	public ScrollRect scrollText;
	public Text textError;
	
	private static ErrorBox _current = null;
	public static ErrorBox current { get { return _current; } }

	void Awake()
	{
		if (_current != null)
		{
			Destroy(gameObject);
			return;
		}

		_current = this;
	}

	void Start()
	{
		// The panel's own event system is enabled only when the scene has none, so UI input keeps
		// working without two systems.
		if (EventSystem.current == null)
		{
			eventSystem.SetActive(true);
		}
	}
	
	public void Show(string error)
	{
		textError.text = error;
        scrollText.verticalNormalizedPosition = 1f;
	}
	
	public void Hide()
	{
		_current = null; 
		Destroy(gameObject);
	}
}
