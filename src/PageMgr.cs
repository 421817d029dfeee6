/*
 * Carousel of UI panels. Left and Right pick the neighbouring index, wrapping to the last or first
 * active panel. Move slides the current panel off one side while the next enters from the other,
 * using 0.2 s anchored-position actions. A moving flag blocks new moves until a 0.3 s delayed
 * callback clears it. The content object is shown in Start only when more than one panel is
 * active, and any Move call hides it again if it finds one or none active.
 */
using UnityEngine;
using QuabeRex;
using QuabeRex.Actions;

public class PageMgr : MonoBehaviour { 

    public enum Dir
    {
        Left,
        Right,
    }
	public RectTransform[] panelsTrans;	
	public GameObject content;
	
	
	private int curIndex;
    /// <summary>
    /// This is the horizontal distance, in anchored units, that panels leave to and enter from.
    /// </summary>
    private int anchorPos = 1500;
    private bool moving = false;
    private const float moveTime = 0.2f;
	
	void Start()
	{
		content.SetActive(false);
		if (panelsTrans.Length > 1)
		{
			int count = 0;
			for (int i = 0; i < panelsTrans.Length; i++)
			{
				if (panelsTrans[i] != null && panelsTrans[i].gameObject.activeInHierarchy) 
				{
					count ++;
                    if (count > 1)
                    {
						content.SetActive(true);
						break;
                    }
				}
			}
		}
	}

    public void Move(int index, Dir dir = Dir.Left)
    {
        // Calls made while a slide runs, calls with an out-of-range index and calls for the
        // current index make no move, but the active-panel check below still runs.
        if (!moving && index >= 0 && index < panelsTrans.Length && index != curIndex)
        {
            moving = true;
            RectTransform panelCurTrans = panelsTrans[curIndex];
            Vector2 vec = panelCurTrans.anchoredPosition;
            // Moving left sends the current panel to -1500 and the next one enters from +1500;
            // moving right mirrors this.
            vec.x = anchorPos;
            if (dir == Dir.Left)
                vec.x = -anchorPos;

			panelCurTrans.gameObject.RunAction(new MTUIAnchorPositionChangeTo(moveTime, vec));

            RectTransform panelNextTrans = panelsTrans[index];
            vec = panelNextTrans.anchoredPosition;
            vec.x = anchorPos;
            if (dir == Dir.Right)
                vec.x = -anchorPos;
            panelNextTrans.anchoredPosition = vec;
            vec.x = 0;
			
			panelNextTrans.gameObject.RunAction(new MTUIAnchorPositionChangeTo(moveTime, vec));

            // The flag is cleared 0.1 s after the 0.2 s slide ends, so both animations finish
            // before another move can start.
            gameObject.RunActions(new MTDelayTime(0.3f), new MTCallFunc(delegate { moving = false; }));

            curIndex = index;
        }
		int count = 0;
		for (int i = 0; i < panelsTrans.Length; i++)
		{
			if (panelsTrans[i] != null && panelsTrans[i].gameObject.activeInHierarchy) 
			{
				count ++;
				if (count > 1)
				{
					break;
				}
			}
		}
		if (count <= 1)
		{
			content.SetActive(false);	
		}
    }

    public void Left()
    {
        int newIndex = curIndex - 1;
        // Stepping left from index 0 wraps to the last active panel; a step that stays in range
        // does not check whether the target is active.
        if (newIndex < 0)
        {
			for (int i = panelsTrans.Length - 1; i >= 0; i--) 
			{
				if(panelsTrans[i] != null && panelsTrans[i].gameObject.activeInHierarchy){
					newIndex = i;
					break;
				}
			}
        }

        Move(newIndex, Dir.Left);
    }

    public void Right()
    {
        int newIndex = curIndex + 1;
        // Stepping right past the end wraps to the first active panel.
        if (newIndex >= panelsTrans.Length)
        {
			for (int i=0;i<panelsTrans.Length;i++)
			{
				if(panelsTrans[i] != null && panelsTrans[i].gameObject.activeInHierarchy)
				{
					newIndex = i;
					break;
				}
			}
        }

        Move(newIndex, Dir.Right);
    }
}
