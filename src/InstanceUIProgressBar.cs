/*
 * Draws the instance level track: a bar image filled by progress and one button per level,
 * numbered from 1 in array order. UpdateBar and UpdateButtonDisplay take the same 1-based level.
 * MarkX adds a cross afterwards and must follow UpdateButtonDisplay, which clears every cross.
 */
using UnityEngine;
using UnityEngine.UI;

public class InstanceUIProgressBar : MonoBehaviour
{
    public GameObject bar;
    public GameObject[] buttons;

    public void UpdateBar(int level)
    {
        Image barImage = bar.GetComponent<Image>();
        int buttonCount = buttons.Length;
        // Level 1 gives an empty bar and the last level a full one. With 5 buttons, level 3 gives
        // (3 - 1) / 4 = 0.5.
        barImage.fillAmount = (level - 1) * 1.0f / (buttonCount - 1);
    }

    public void UpdateButtonDisplay(int checkLevel)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            GameObject button = buttons[i];
            InstanceLevelButton.State state = InstanceLevelButton.State.None;
            int level = i + 1;
            // With checkLevel 3, buttons 1 and 2 are Passed, button 3 is Touched, and button 4
            // onwards are Untouched.
            if (level < checkLevel)
            {
                state = InstanceLevelButton.State.Passed;
            }
            else if (level > checkLevel)
            {
                state = InstanceLevelButton.State.Untouched;
            }
            else
            {
                state = InstanceLevelButton.State.Touched;
            }
            SetButton(button, state);
            button.GetComponentInChildren<Text>().text = level.ToString();
        }
    }

    void SetButton(GameObject obj, InstanceLevelButton.State state)
    {
        GameObject open = obj.transform.Find("open").gameObject;
        GameObject closed = obj.transform.Find("closed").gameObject;
        GameObject gou = obj.transform.Find("gou").gameObject;
        GameObject cha = obj.transform.Find("cha").gameObject;

        // Passed shows "open" plus "gou", Touched shows only "open", and Untouched shows only
        // "closed". "cha" is always hidden here.
        bool enableOpen = true;
        bool enableOk = false;
        if (state == InstanceLevelButton.State.Passed)
        {
            enableOk = true;
        }
        else if (state == InstanceLevelButton.State.Touched)
        {
        }
        else if (state == InstanceLevelButton.State.Untouched)
        {
            enableOpen = false;
        }
        else
        {
            // None, or any other state, logs an error but is still drawn with "open" and without
            // "gou".
            Debug.LogError("shouldnt be here!!!");
        }
        open.SetActive(enableOpen);
        closed.SetActive(!enableOpen);
        gou.SetActive(enableOk);
        cha.SetActive(false);
    }

    public void MarkX(int level)
    {
        // level is 1-based; 0 or a value past the array length throws.
        GameObject cha = buttons[level - 1].transform.Find("cha").gameObject;
        cha.SetActive(true);
    }
}
