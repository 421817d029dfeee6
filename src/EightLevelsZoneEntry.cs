/*
 * On start, finds the button, title and countdown text under this object by fixed child paths and
 * passes them to EightLevelsZoneManager to refresh the activity icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class EightLevelsZoneEntry : MonoBehaviour
{
    private GameObject content;
    private Text title;
    private Text countDownText;
    void Start()
    {
        content = transform.Find("Button").gameObject;
        title = transform.Find("Button/Activity/Title").GetComponent<Text>();
        countDownText = transform.Find("Button/Activity/CountDownText").GetComponent<Text>();
        EightLevelsZoneManager.Instance.UpdateActivityIcon(content, title, countDownText);
    }
}
