/*
 * Builds a grid of labels by cloning a prototype Text under root, labelling each "column:row" and
 * spacing them from root's lower-left corner, then hides the prototype.
 */
using UnityEngine;
using UnityEngine.UI;

public class CheatItemCoord : MonoBehaviour
{
    public RectTransform root;
    public Text prototype;
    public Text[,] array;

    void Awake()
    {

    }

    public void Init(float rGap, float cGap, int rCount, int cCount)
    {
        array = new Text[rCount, cCount];
        for (int r = 0; r < rCount; r++)
        {
            for (int c = 0; c < cCount; c++)
            {
                var item = Instantiate(prototype).GetComponent<Text>();
                // Column comes first, so c=2, r=1 reads "2:1".
                item.text = c + ":" + r;
                RectTransform rect = item.GetComponent<RectTransform>();
                rect.SetParent(root);
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.zero;
                // For example, with cGap=50, c=2 and r=0, x is 100 and y is 0.
                rect.anchoredPosition3D = new Vector3(c * cGap, r * rGap, 0 - 10);
                array[r, c] = item;
            }

        }
        // This runs after cloning, so the clones are made while the prototype is still active.
        prototype.gameObject.SetActive(false);
    }
}
